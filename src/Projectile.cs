/*
 * Runs a projectile that is reused through deactivation. Awake saves the starting lifetime, and
 * OnEnable restores it, resets the bounce budget and keeps the circle collider off for 0.125
 * seconds. The projectile ends with SetActive(false) on timeout, on certain hits or when its
 * bounces run out, spawning explosionPrefab where one is set. OnDisable destroys it instead when
 * destroyOnDisable is on.
 */
using System.Collections;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public float deathTimer;
    public bool deathTimed;
    public GameObject explosionPrefab;
    public bool destroyOnDisable;
    public bool playerProjectile;
    public CircleCollider2D circleCollider2D;
    float deathTimerHolder;
    

    [Header("BOUNCE")]
    public bool doesBounce;
    int bounceCountHolder;
    public int bounceCount = 1;
    public Rigidbody2D body2D;
    Vector3 lastFrameVelocity;
    public Material afterBounceMaterial;
    public bool changeMaterialAfterBounce;
    public SpriteRenderer sprite;
    
    void Awake()
    {
        deathTimerHolder = deathTimer;
    }

    void OnEnable()
    {
        deathTimer = deathTimerHolder;
        if(circleCollider2D)
            circleCollider2D.enabled = false;
        
        if(doesBounce)
        {
            bounceCountHolder = bounceCount;
        }
        StartCoroutine(StartColliderDelay());
    }

    IEnumerator StartColliderDelay()
    {
        yield return new WaitForSeconds(0.125f);
        if(circleCollider2D)
            circleCollider2D.enabled = true;
    }
    
    void Update()
    {
        if(doesBounce && body2D)
        {
            // Velocity is stored only above speed 1, so a body slowed by contact keeps the last
            // clear direction for Bounce.
            if(body2D.velocity.sqrMagnitude > 1f)
            {
                lastFrameVelocity = body2D.velocity;
            }
        }

        if(!deathTimed){return;}
        deathTimer -= Time.deltaTime;
        if(deathTimer <= 0)
        {
            if(explosionPrefab != null)
            {
                Instantiate(explosionPrefab, transform.position, Quaternion.identity);
            }
            gameObject.SetActive(false);
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // A player projectile with damage ID 16 pops an enemy projectile. Other player projectiles
        // pass through, and the early return skips the checks below.
        if((other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged")) && !playerProjectile)
        {
            if(GameManager.instance.CheckDamageID(other.GetComponent<PlayerDamage>().damageID, 16))
            {
                Pop();
            }
            return;
        }

        if(other.CompareTag("Player") && !playerProjectile && other.GetComponent<PlayerHealth>())
        {
            // Against the player, a projectile without an explosion is removed only if the player
            // is not already damaged; explosive ones are not removed here.
            if(other.GetComponent<PlayerHealth>().isDamaged == false && explosionPrefab == null)
            {
                gameObject.SetActive(false);
            }
        }
        else if(other.name.Contains("IceCrystal"))
        {
            if(explosionPrefab)
            {
                Instantiate(explosionPrefab, transform.position, Quaternion.identity);
            }
            gameObject.SetActive(false);
        }
        else if(other.CompareTag("Wall") && explosionPrefab == null)
        {
            gameObject.SetActive(false);
        }
    }

    public void Pop()
    {
        if(explosionPrefab)
        {
            Instantiate(explosionPrefab, transform.position, Quaternion.identity);
        }
        gameObject.SetActive(false);
    }

    void OnDisable()
    {
        if(destroyOnDisable)
        {
            Destroy(gameObject);
        }
    }

    void OnCollisionEnter2D(Collision2D other)
    {
        if(explosionPrefab != null)
        {
            ContactPoint2D contact = other.contacts[0];
     
            Quaternion rot = Quaternion.FromToRotation(Vector3.up, contact.normal);
            Vector3 pos = contact.point;

            // When the normal points straight down, FromToRotation yields a half-turn about x (x
            // component 1), tipping the prefab out of the 2D plane, so a half-turn about z is used
            // instead.
            if(rot.x == 1)
            {
                rot = Quaternion.Euler(0,0,180);
            }
            Instantiate(explosionPrefab, pos, rot);
        }
        // Each collision spends one bounce and deactivates the projectile once none remain; e.g.
        // bounceCount 1 bounces once and is removed on the second hit.
        if(doesBounce && bounceCountHolder > 0)
        {
            bounceCountHolder -=1;
            Bounce(other.contacts[0].normal);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void Bounce(Vector3 collisionNormal)
    {
        // Scaling past the clamp fixes the outgoing speed at 5, so incoming (3, 0) on normal (-1,
        // 0) leaves as (-5, 0).
        Vector3 newDirectionVelocity = Vector3.Reflect(lastFrameVelocity.normalized, collisionNormal);
        body2D.velocity = Vector3.ClampMagnitude(newDirectionVelocity * 1000, 5f);

        if(changeMaterialAfterBounce && sprite)
        {
            sprite.material = afterBounceMaterial;
        }
    }

}
