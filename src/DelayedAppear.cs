/*
 * Shows its object only while GameManager.controllerInfoShown is still false, and later copies
 * hide at once. The first copy shrinks to zero, waits delay seconds, then grows back. Each frame
 * for about one second it moves halfway to its original scale, and at the end it snaps exactly to
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayedAppear : MonoBehaviour
{
    public float delay = 5;

    Vector3 startScale;
    float durationHolder;

    void Start()
    {
        if (GameManager.instance.controllerInfoShown) {
            gameObject.SetActive(false);
            return;
        }

        GameManager.instance.controllerInfoShown = true;
        startScale = transform.localScale;
        transform.localScale = Vector3.zero;
        durationHolder = 1f;
        StartCoroutine(DelayedSpawn());
    }

    IEnumerator DelayedSpawn() {
        yield return new WaitForSeconds(delay);

        while (durationHolder > 0) {
            transform.localScale = Vector3.Lerp(transform.localScale, startScale, 0.5f);
            durationHolder -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        transform.localScale = startScale;
    }
}
