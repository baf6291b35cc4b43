/*
 * A projectile that destroys each ice crystal it touches, growing by 0.1 per crystal until its y
 * scale reaches 1.95. When it hits a wall, it spawns frostExplosion at its current scale and
 * destroys itself.
 */
using UnityEngine;

public class FrostPaladinBall : MonoBehaviour
{
    public GameObject frostExplosion;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.name.Contains("IceCrystal"))
        {
            other.GetComponent<IceCrystal>().DealFatalDamage();

            if(transform.localScale.y < 1.95)
            {
                if(transform.localScale.x >= 0)
                {
                    transform.localScale += Vector3.one * 0.1f;
                }
                else 
                {
                    // Keeps a negative x scale negative while its size grows: (-1, 1, 1) becomes
                    // (-1.1, 1.1, 1.1).
                    transform.localScale = transform.localScale + new Vector3(-1f, 1f, 1f) * 0.1f;
                }
            }
        }
        else if (other.CompareTag("Wall"))
        {
            GameObject crystal = Instantiate(frostExplosion, transform.position, Quaternion.identity);
            crystal.transform.localScale = transform.localScale;
            Destroy(gameObject);
        }
    }
}
