/*
 * Fires the projectile prefab from this position along direction at projectileSpeed, once every
 * repeatTimeRate seconds while isShooting stays true. A non-negative startDelay starts the loop
 * automatically; otherwise StartShoot must be called, and each call starts another loop.
 */
using System.Collections;
using UnityEngine;

public class ProjectileSpawner : MonoBehaviour
{
    public bool disableWhenNearPlayer;
    public float dissableDistance;
    [Space(10)]
    public float projectileSpeed = 1f;
    public GameObject projectile;
    public Vector3 direction;
    public bool isShooting;
    public float repeatTimeRate = 1f;
    public float startDelay = -1;

    void Update()
    {
        if(disableWhenNearPlayer)
        {
            // Only horizontal distance to the player counts. Once the player is close, isShooting
            // is cleared and the loop ends at its next check, and Update never sets the flag
            // again.
            if(Mathf.Abs(transform.position.x - GameManager.instance.playerAttack.transform.position.x) < dissableDistance)
            {
                isShooting = false;
            }
        }
    }

    void Start()
    {
        if(startDelay >= 0)
        {
            StartCoroutine(StartDelay());
        }
    }

    IEnumerator StartDelay()
    {
        yield return new WaitForSeconds(startDelay);
        StartCoroutine(StartShooting());
    }

    public void StartShoot()
    {
        StartCoroutine(StartShooting());
    }

    IEnumerator StartShooting()
    {
        isShooting = true;
        while(isShooting)
        {
            var currentProjectile = Instantiate(projectile, transform.position, Quaternion.identity);
            var body2D = currentProjectile.GetComponent<Rigidbody2D>();
            body2D.velocity = direction.normalized * projectileSpeed;
            yield return new WaitForSeconds(repeatTimeRate);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position,0.25f);
    }
}
