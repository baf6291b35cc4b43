/*
 * Heals the player on touch, but only when the pickup can have an effect, and records the pickup
 * kind in stat counters. Relic 147 scales the HP and soul amounts once, in Start. Relic 235 turns
 * a plain HP pickup into energy.
 */
using System;
using UnityEngine;

public class HealthPickUp : MonoBehaviour
{
    public GameObject plusText;
    public int HPamount;
    public int SoulHPamount;
    public int TemporaryHPamount;

    void Start()
    {
        if(GameManager.instance.runSettings.currentRelics.Contains(147))
        {
            // The relic value is rounded before multiplying because the amounts are ints. A value
            // of 1.4 gives ×1, and 2.6 gives ×3.
            HPamount *= Mathf.RoundToInt(GameManager.instance.GetRelicValue(147));
            SoulHPamount *= Mathf.RoundToInt(GameManager.instance.GetRelicValue(147));
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if(other.CompareTag("Player"))
        {
            // A plain HP pickup touched at full health does nothing and stays in place, unless
            // relic 235 is held, since that relic converts the pickup to energy.
            if ((GameManager.instance.runSettings.playerHealthHolder < GameManager.instance.runSettings.playerMaxHP) || SoulHPamount > 0 || TemporaryHPamount > 0 || GameManager.instance.runSettings.currentRelics.Contains(235))
            {
                if(GameManager.instance.runSettings.currentRelics.Contains(235) && HPamount > 0 && SoulHPamount <= 0 && TemporaryHPamount <= 0)
                {
                    // Converts the HP into energy at the relic's rate. For example, a relic value
                    // of 2.5 and 2 HP give 5 energy. No health is restored and no plus text is
                    // shown.
                    GameManager.instance.playerAttack.ChangeEnergyAmount(Mathf.RoundToInt(GameManager.instance.GetRelicValue(235) * HPamount));
                    GameManager.instance.procketRelics.RelicProcked(235, 2);
                }
                else
                {
                    Vector3 offset = new Vector3(0, 1, 0);
                    Instantiate(plusText, transform.position + offset, Quaternion.identity);
                    GameManager.instance.playerHealth.HealthChange(HPamount, SoulHPamount, TemporaryHPamount);
                }
                
                // Both branches fall through to here, so the pickup is always consumed and relic
                // 147 is reported whether the heal or the energy path ran.
                GetComponent<PowerUpPickUp>().PickUp();
                
                if(GameManager.instance.runSettings.currentRelics.Contains(147))
                {
                    GameManager.instance.procketRelics.RelicProcked(147, 2);
                }

                // A pickup carrying several kinds of healing increments each matching counter.
                if(HPamount > 0)
                {
                    GameManager.instance.statCounter.StatChange(15, 1);
                }

                if(SoulHPamount > 0)
                {
                    GameManager.instance.statCounter.StatChange(16, 1);
                }

                if(TemporaryHPamount > 0)
                {
                    GameManager.instance.statCounter.StatChange(74, 1);
                }
            }
        }
    }
}
