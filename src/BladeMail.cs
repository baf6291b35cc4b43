/*
 * While relic 72 is owned at start, pulses a damage collider on for 0.1 s with particles, waiting
 * the relic's value in seconds between pulses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BladeMail : MonoBehaviour
{
    public GameObject damageCollider;

    public ParticleSystem particles;

    void Start()
    {
        damageCollider.SetActive(false);
        if (GameManager.instance.runSettings.currentRelics.Contains(72))
        {
            StartCoroutine(BladeMailIenum());
        }
    }


    IEnumerator BladeMailIenum()
    {
        // Checked after each pulse; the loop stops once normal plus soul HP reach zero.
        while(GameManager.instance.runSettings.playerHealthHolder + GameManager.instance.runSettings.playerSoulHP > 0)
        {
            yield return new WaitForSeconds(GameManager.instance.GetRelicValue(72));
            particles.Play();
            damageCollider.SetActive(true);
            GameManager.instance.procketRelics.RelicProcked(72, 2f);
            yield return new WaitForSeconds(0.1f);
            damageCollider.SetActive(false);
        }
    }
}
