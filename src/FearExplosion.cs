/*
 * Adjusts an explosion from the run settings as it wakes. Outfit 2 sets the base scale from the
 * first extra upgrade. Relic 124 enlarges the explosion and relic 125 raises its damage, each by
 * its relic value as a percentage. Relic 204 adds damage IDs 1 and 2.
 */
using UnityEngine;

public class FearExplosion : MonoBehaviour
{
    public PlayerDamage playerDamage;

    private void Awake()
    {
        if (GameManager.instance.runSettings.selectedOutfitNum == 2)
        {
            // Adds 15% per upgrade level; a level of 2 gives a scale of 1.3.
            transform.localScale = Vector3.one * (1 + GameManager.instance.runSettings.extraUpgrades[0] * 0.15f);
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(124))
        {
            // Multiplies the current scale, so it stacks on the outfit scale: 1.3 with a relic
            // value of 20 becomes 1.56.
            transform.localScale = transform.localScale * (1 + GameManager.instance.GetRelicValue(124) * 0.01f);
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(125))
        {
            playerDamage.damage = playerDamage.damage * (1 + GameManager.instance.GetRelicValue(125) * 0.01f);
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(204))
        {
            playerDamage.damageID.Add(1);
            playerDamage.damageID.Add(2);
        }
    }
}
