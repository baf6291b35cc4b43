using UnityEngine;

public class FrostSnowBall : MonoBehaviour
{
    public Rigidbody2D body2D;

    public bool isFirst = true;
    public GameObject snowProjectile;

    void StopSnowBall()
    {
        // Only the first snowball splits into eight shards, each at speed 5; shards leave isFirst
        // unset so they do not split again.
        if (isFirst)
        {
            int num = 8;
            int num2 = 1;
            for (int i = 0; i < num2; i++)
            {
                for (int j = 0; j < num; j++)
                {
                    // Integer division gives 45-degree steps; angles run 45 to 360, so one shot
                    // goes straight right.
                    float y = 360 / num * (j + 1);

                    GameObject projectile = Instantiate(snowProjectile, transform.position, Quaternion.identity);
                    // Rotating about the y axis and then taking x and z as the 2D direction yields
                    // a unit circle in the XY plane.
                    Vector3 rotation = Quaternion.AngleAxis(y, new Vector3(0, -1, 0)) * Vector3.right;
                    rotation = new Vector3(rotation.x, rotation.z, 0f);
                    projectile.GetComponent<Rigidbody2D>().velocity = rotation.normalized * 5f;
                }
            }
        }
        body2D.velocity = Vector3.zero;
    }

    void DestroySelf()
    {
        Destroy(gameObject);
    }
}
