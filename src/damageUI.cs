/*
 * Registers with the player's health at the end of the first frame. Each trigger flashes the
 * container on and off twice in 0.15-second steps, ending hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MinMaxSlider;


public class damageUI : MonoBehaviour
{
    public GameObject container;
    IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        GameManager.instance.playerHealth.damageUI = this;
    }

    public void TriggerDamageUI() {
        StartCoroutine(TriggerIt());
    }

    IEnumerator TriggerIt() {
        container.SetActive(true);
        yield return new WaitForSeconds(0.15f);
        container.SetActive(false);
        yield return new WaitForSeconds(0.15f);
        container.SetActive(true);
        yield return new WaitForSeconds(0.15f);
        container.SetActive(false);
    }
}
