/*
 * Animates one icon in the strip of recently triggered relics; ProckedRelics sets its fields
 * before Start and later destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProckedRelicItem : MonoBehaviour
{
    public float timer = 2;
    public int index;
    public Image image;

    public ProckedRelics procketRelics;

    void Start()
    {
        StartCoroutine(Decay());
    }

    IEnumerator Decay()
    {
        while (timer > 0)
        {
            // Each frame closes 5 * deltaTime of the gap, so any starting scale eases toward one.
            image.transform.localScale = Vector3.Lerp(image.transform.localScale, Vector3.one, 5 * Time.deltaTime);

            // Alpha equals the remaining time, so the icon fades out over its final second.
            image.color = new Color(image.color.r, image.color.g, image.color.b, timer);

            timer -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }
}
