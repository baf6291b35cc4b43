/*
 * On touching lava, makes the ground collider solid for 1.5 seconds and then turns it back into a
 * trigger. Its other coroutine yields every physics step for the component's lifetime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerGround : MonoBehaviour
{
    BoxCollider2D boxCollider;
    private void Start()
    {
        boxCollider = GetComponent<BoxCollider2D>();
        StartCoroutine("SetPastPosition");
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Lava"))
        {
            StartCoroutine("Damaged");
        }
    }
    private IEnumerator Damaged()
    {
        // While isTrigger is false the box blocks movement instead of just reporting overlaps.
        // Each lava contact restarts this window.
        boxCollider.isTrigger = false;
        yield return new WaitForSeconds(1.5f);
        boxCollider.isTrigger = true;
    }
    private IEnumerator SetPastPosition()
    {
        bool doIt = true;
        while (doIt)
        {
            yield return new WaitForFixedUpdate();
        }
    }
}
