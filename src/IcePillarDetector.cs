/*
 * Hands an entering IceCrystal that is not being eaten to the frost warrior as its pillar and
 * calls GoToPillar, unless the warrior already has one or is enraged.
 */
using UnityEngine;

public class IcePillarDetector : MonoBehaviour
{
    public FrostWarrior frostWarrior;
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (frostWarrior.icePillar != null || frostWarrior.enraged)
        {
            return;
        }

        if (other.transform.name.Contains("IceCrystal") && !other.GetComponent<IceCrystal>().isBeingEaten)
        {
            frostWarrior.icePillar = other.GetComponent<IceCrystal>();
            frostWarrior.GoToPillar();
        }
    }
}
