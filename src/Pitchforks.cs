/*
 * Reacts to thrown pitchforks hitting something. The first collision spawns explosionPrefab once
 * at the contact point, turned to the surface normal. Any collision, or a player projectile hit
 * that passes CheckDamageID, runs HitIEnum, which stops the physics body and lets the object drift
 * briefly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pitchforks : MonoBehaviour
{
    public GameObject explosionPrefab;
    public Transform explosionPosition;
    public Animator myAnim;
    public Rigidbody2D body2D;

    Quaternion rot;

    private void OnCollisionEnter2D(Collision2D other)
    {
        if(explosionPrefab != null)
        {
            // The first contact point
            ContactPoint2D hit = other.contacts[0];

            // Convert the normal to a rotation (this will go from normal pointing Forward to it pointing up)
            rot = Quaternion.FromToRotation(Vector3.up, hit.normal);

            // Convert the point to a Vector3
            Vector3 pt = hit.point;

            // A quaternion with x equal to 1 is a half turn about the x axis; it is swapped for a
            // half turn about z so the explosion stays in the 2D plane.
            if(rot.x == 1)
            {
                rot = Quaternion.Euler(0, 0, 180);
            }
            Instantiate(explosionPrefab, pt, rot);
            // Clearing the prefab limits the explosion to one; later collisions still run
            // HitIEnum.
            explosionPrefab = null;
        }

        StartCoroutine(HitIEnum());
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
        {
            if(GameManager.instance.CheckDamageID(other.GetComponent<PlayerDamage>().damageID, 16))
            {
                StartCoroutine(HitIEnum());
            }
        }
    }

    /// <summary>
    /// For 0.6 seconds, moves along the stored normal direction at 1 unit per second plus 0.5 units
    /// per second downward, and flips the sprite when that direction points right.
    /// </summary>
    IEnumerator HitIEnum()
    {
        body2D.isKinematic = true;
        transform.rotation = Quaternion.Euler(0, 0, 0);
        body2D.velocity = Vector3.zero;
        body2D.angularVelocity = 0;
        myAnim.SetBool("HasHit", true);
        float duration = 0.6f;
        Vector3 direction = rot * Vector3.up;
        if (direction.x > 0)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
        while (duration > 0)
        {
            transform.position += direction.normalized * Time.deltaTime;
            transform.position += Vector3.down * 0.5f * Time.deltaTime;
            duration -= Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
    }
}
