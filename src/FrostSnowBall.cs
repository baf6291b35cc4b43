/*
 * Halts a snowball and, if it is the first one, bursts it into eight shards moving outward at
 * speed 5; DestroySelf removes the object.
 */
using UnityEngine;

public class FrostSnowBall : MonoBehaviour
{
    public Rigidbody2D body2D;

    public bool isFirst = true;
    public GameObject snowProjectile;

    void StopSnowBall()
    {
        if (isFirst)
        {
            int shardCount = 8;
            int waveCount = 1;
            for (int i = 0; i < waveCount; i++)
            {
                for (int j = 0; j < shardCount; j++)
                {
                    // Integer division gives 45 degrees, so the shards sit at 45, 90, and so on up
                    // to 360.
                    float angle = 360 / shardCount * (j + 1);

                    GameObject projectile = Instantiate(snowProjectile, transform.position, Quaternion.identity);
                    // Rotating right around the negative y axis gives a vector in the x/z plane.
                    // Its z component is then moved into y to make a 2D direction.
                    Vector3 direction = Quaternion.AngleAxis(angle, new Vector3(0, -1, 0)) * Vector3.right;
                    direction = new Vector3(direction.x, direction.z, 0f);
                    projectile.GetComponent<Rigidbody2D>().velocity = direction.normalized * 5f;
                }
            }
        }
        // Stops the snowball itself whether or not shards were spawned.
        body2D.velocity = Vector3.zero;
    }

    void DestroySelf()
    {
        Destroy(gameObject);
    }
}
