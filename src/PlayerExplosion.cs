/*
 * Adds 1 to stat 71 for each explosion. Relic 172 scales the explosion by 1 plus its value as a
 * percentage, so 25 gives 1.25 times.
 */
using UnityEngine;

public class PlayerExplosion : MonoBehaviour
{

    private void Awake()
    {
        GameManager.instance.statCounter.StatChange(71, 1);
        if (GameManager.instance.runSettings.currentRelics.Contains(172))
        {
            transform.localScale *= 1 + GameManager.instance.GetRelicValue(172) * 0.01f;
        }
    }
}
