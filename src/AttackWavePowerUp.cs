/*
 * Pickup that gives the player attack energy on contact, but only while energy is below maxEnergy;
 * it then removes itself through PowerUpPickUp and records stat 14.
 */
using UnityEngine;

public class AttackWavePowerUp : MonoBehaviour
{

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.CompareTag("Player") && GameManager.instance.playerAttack.maxEnergy > GameManager.instance.playerAttack.remainingEnergy)
        {
            int energyAmount = 5;
            if(GameManager.instance.runSettings.currentRelics.Contains(54))
            {
                // Relic 54 adds its rounded value to the base 5, e.g. a value of 2.6 gives 5 + 3 =
                // 8 energy.
                energyAmount += Mathf.RoundToInt(GameManager.instance.GetRelicValue(54));
                GameManager.instance.procketRelics.RelicProcked(54, 2f);
            }
            GameManager.instance.playerAttack.ChangeEnergyAmount(energyAmount);
            GetComponent<PowerUpPickUp>().PickUp();
            GameManager.instance.statCounter.StatChange(14);
        }
    }
}
