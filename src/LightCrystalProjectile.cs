/*
 * Player crystal shot that grows in, expires on a timer and ends on walls, enemies or props with
 * an explosion or pooled muzzle effect. Init prepares a reused instance: it stores the pool's
 * release callback, resets the timer, shrinks the shot to zero and reruns StartColliderDelay. That
 * coroutine grows the shot back to the size captured in Awake before it enables the damage
 * colliders. Start applies relic and gem bonuses, and DestroyThisObject either hands the object
 * back through the callback or destroys it, guarded to run once per activation. Gem upgrade (1, 2)
 * turns the shot into a sword that passes through enemies, and upgrade (1, 0) lets bouncing shots
 * reflect off walls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightCrystalProjectile : MonoBehaviour
{
    /// <summary>
    /// Seconds to grow from zero to full size; the colliders stay off until then.
    /// </summary>
    public float colliderDelay = 0.125f;
    public float deathTimer;
    public GameObject explosionPrefab;
    public Rigidbody2D body2D;
    /// <summary>
    /// Last velocity with speed above 1, kept so Bounce reflects the direction the shot had before
    /// the hit.
    /// </summary>
    private Vector3 lastFrameVelocity;

    public PlayerDamage playerDamage;

    public bool doesBounce;

    public float currentSpeed;

    public SpriteRenderer sprite;

    public bool isEventProjectile;

    public bool isPooledObject;

    public bool hasMuzzleExplosion;

    public GameObject swordVariant;

    public ProjectileRotation procRotation;
    public CircleCollider2D damageColliderSolid;
    public CapsuleCollider2D damageColliderTrigger;
    private Vector3 startSize;

    private bool isActive;

    /// <summary>
    /// Release callback from the pool; invoked only when isPooledObject is set.
    /// </summary>
    private System.Action<LightCrystalProjectile> _killAction;
    /// <summary>
    /// Counts down from deathTimer; reset by both Init and Start.
    /// </summary>
    private float deathTimerHolder;

    public void Init(System.Action<LightCrystalProjectile> killAction)
    {
        this._killAction = killAction;
        this.isActive = true;
        this.deathTimerHolder = this.deathTimer;
        // Zero scale is the starting point for the grow-in coroutine.
        this.transform.localScale = Vector3.zero;

        if (this.damageColliderSolid) this.damageColliderSolid.enabled = false;
        if (this.damageColliderTrigger) this.damageColliderTrigger.enabled = false;

        // Stopping earlier coroutines keeps a grow-in left from the previous use from enabling the
        // colliders early.
        this.StopAllCoroutines();
        this.StartCoroutine(this.StartColliderDelay());
    }

    private IEnumerator StartColliderDelay()
    {
        var timer = this.colliderDelay;
        while (timer > 0)
        {
            // The step is 1/timer per second, so it grows as time runs out: with the default 0.125
            // s and a 1/60 s frame the first step is about 0.13, and the last frames close the
            // remaining gap.
            this.transform.localScale = Vector3.MoveTowards(this.transform.localScale, this.startSize, 1/timer * Time.deltaTime);
            timer -= Time.deltaTime;
            yield return null;
        }
        
        // Snaps to the exact size in case the steps fell short.
        this.transform.localScale = this.startSize;

        if (this.damageColliderSolid) this.damageColliderSolid.enabled = true;
        if (this.damageColliderTrigger) this.damageColliderTrigger.enabled = true;
    }

    void Awake()
    {
        // Reads the prefab scale before any Init zeroes it; upgrade (1, 3) halves it for non-event
        // shots.
        this.startSize = this.transform.localScale;
        if(GameManager.instance.CheckGemGemUpgrade(1, 3) && !this.isEventProjectile)
        {
            this.startSize *= 0.5f;
        }
    }

    void Start()
    {
        // Start runs once per object, so these bonuses are not reapplied when a pooled shot is
        // reused.
        deathTimerHolder = deathTimer;

        if(!this.isEventProjectile)
        {
            if(GameManager.instance.runSettings.currentRelics.Contains(96))
            {
                // Relic 96 adds its value as a percent, so a value of 20 multiplies damage by 1.2.
                playerDamage.damage *= 1 + GameManager.instance.GetRelicValue(96) * 0.01f;
            }
            // Relic 98 adds a damage ID that depends on the outfit: 7 with a pink tint for outfit
            // 0, and 9 for outfit 2.
            if(GameManager.instance.runSettings.currentRelics.Contains(98) && GameManager.instance.CheckOutfitId(0))
            {
                playerDamage.damageID.Add(7);
                sprite.color = new Color32(255, 49, 168, 255);
                GameManager.instance.procketRelics.RelicProcked(98, 2f);
            }
            if(GameManager.instance.runSettings.currentRelics.Contains(98) && GameManager.instance.CheckOutfitId(2))
            {
                playerDamage.damageID.Add(9);
                GameManager.instance.procketRelics.RelicProcked(98, 2f);
            }

            if(GameManager.instance.CheckGemGemUpgrade(1, 2))
            {
                sprite.enabled = false;
                swordVariant.SetActive(true);
                procRotation.enabled = true;

                // The sword form moves the solid collider 0.2 to the right and makes it a trigger,
                // so its hits arrive through OnTriggerEnter2D. It also gets a wider capsule and
                // 25% more damage.
                damageColliderSolid.transform.position += Vector3.right * 0.2f;
                damageColliderSolid.isTrigger = true;
                damageColliderTrigger.size = new Vector2(1.125f, 0.8f);
                playerDamage.damage *= 1.25f;
            }
        }
    }

    void Update()
    {
        deathTimerHolder -= Time.deltaTime;
        // Setting the timer to 10 afterwards stops expiry from firing again each frame before the
        // object is gone or released.
        if(deathTimerHolder <= 0)
        {
            if(hasMuzzleExplosion)
            {
                Pooler.instance.PlayerMuzzle(transform.position, Quaternion.identity);
            }
            else
            {
                Instantiate(explosionPrefab, transform.position, Quaternion.identity);
            }
            DestroyThisObject();
            deathTimerHolder = 10;
        }

        if (body2D.velocity.sqrMagnitude > 1)
            this.lastFrameVelocity = body2D.velocity;
    }

    void OnCollisionEnter2D(Collision2D other)
    {
        // Branch order matters. With the bounce upgrade, walls only ever bounce the shot (when
        // doesBounce is set) and never end it. The sword form ignores solid contacts, and
        // everything else explodes at the contact point.
        if(GameManager.instance.CheckGemGemUpgrade(1, 0) && !this.isEventProjectile && other.gameObject.CompareTag("Wall"))
        {
            if(this.doesBounce)
            {
                this.Bounce(other.contacts[0].normal);
            }
        }
        else if(GameManager.instance.CheckGemGemUpgrade(1, 2) && !this.isEventProjectile)
        {
            return;
        }
        else
        {
            // Without an explosion prefab the shot is not ended here.
            if(explosionPrefab != null)
            {
                var contactPoint = other.contacts[0];
                // Turns the effect's up axis to the contact normal; a result of exactly 180° about
                // x (x component 1) is replaced by 180° about z to keep the effect flat.
                Quaternion rot = Quaternion.FromToRotation(Vector3.up, contactPoint.normal);
                Vector3 pos = contactPoint.point;

                if(rot.x == 1)
                {
                    rot = Quaternion.Euler(0, 0, 180f);
                }

                if(hasMuzzleExplosion)
                {
                    Pooler.instance.PlayerMuzzle(pos, rot);
                }
                else
                {
                    Instantiate(explosionPrefab, pos, rot);
                }
                DestroyThisObject();
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // The sword form ends only on walls and passes through enemies; other shots end on enemies
        // or props here without an explosion.
        if(GameManager.instance.CheckGemGemUpgrade(1, 2) && !this.isEventProjectile)
        {
            if(other.gameObject.CompareTag("Wall"))
            {
                if(hasMuzzleExplosion)
                {
                    Pooler.instance.PlayerMuzzle(transform.position, transform.rotation);
                }
                else
                {
                    Instantiate(explosionPrefab, transform.position, transform.rotation);
                }
                DestroyThisObject();
            }
        }
        else if(other.CompareTag("Enemy") || other.gameObject.CompareTag("Props"))
        {
            DestroyThisObject();
        }
    }

    private void DestroyThisObject()
    {
        // Guards against several hits in one frame, so the pool gets the object back once; Init
        // sets the flag again.
        if(!this.isActive)
            return;
            
        if(this.isPooledObject)
        {
            _killAction.Invoke(this);
        }
        else
        {
            Destroy(gameObject);
        }
        
        this.isActive = false;
    }

    private void Bounce(Vector3 collisionNormal)
    {
        var direction = Vector3.Reflect(lastFrameVelocity.normalized, collisionNormal);
        // A reflected unit direction times 1000 is clamped to length 5, so a bounce leaves at
        // speed 5 whatever the incoming speed.
        this.body2D.velocity = Vector3.ClampMagnitude(direction * 1000, 5);
    }
}
