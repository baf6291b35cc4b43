/*
 * On start, fires a ring of projectiles outward from this object's position, evenly spaced around
 * a circle at speed 5. The ring count, per-ring projectile count and post-ring delay are set
 * inside the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class test01boom : MonoBehaviour
{
    public GameObject palyProjectile;

    void Start()
    {
        CircleFireballs(transform.position);
    }

    public void CircleFireballs(Vector3 spawnPosition)
    {
        StartCoroutine(CircleFireballAttack(spawnPosition));
    }

    IEnumerator CircleFireballAttack(Vector3 spawnPosition)
    {
        int maxProjectiles = 4;
        int maxCicles = 1;
        float plusAngle = 0;

        for (int j = 0; j < maxCicles; j++)
        {
            for (int i = 0; i < maxProjectiles; i++)
            {
                // This uses integer division: with 4 projectiles the step is 90, giving angles 90,
                // 180, 270 and 360. A count that does not divide 360 evenly would truncate the
                // step.
                float angle = 360 / maxProjectiles * (i + 1);
                GameObject projectile = Instantiate(palyProjectile, spawnPosition, Quaternion.identity);
                // Rotating right around the down axis gives a direction in the XZ plane, and the
                // next line maps its x and z onto 2D x and y.
                Vector3 direction = Quaternion.AngleAxis(angle, Vector3.down) * Vector3.right;
                direction = new Vector3(direction.x,direction.z,0);
                projectile.GetComponent<Rigidbody2D>().velocity = direction.normalized * 5f;
            }
            plusAngle += 360 / (maxProjectiles * 2);
            // The two waits add up to a 0.4 s pause after each ring.
            yield return new WaitForSeconds(0.1f);
            yield return new WaitForSeconds(0.3f);
        }
    }
}
