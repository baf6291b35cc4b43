/*
 * Disables this object in Awake unless a random draw in [0, 1] is at most chance.
 */
using UnityEngine;

public class OptionalScenery : MonoBehaviour
{
    [Range(0f, 1f)]
    public float chance;

    private void Awake()
    {
        if(Random.Range(0f, 1f) > chance)
        {
            gameObject.SetActive(false);
        }
    }
}
