/*
 * Drives a melee enemy that chases the object named PlayerGround with A* pathfinding, winds up a
 * telegraphed attack when close, and handles damage, death and revival. Start hands off to
 * StartDelay before any movement. Update then runs Move and Attack while the shared EnemyHealth
 * reports it alive. isMidAttack gates new attacks and is held true during startup, attack
 * cooldowns and revival. Hits run through Hit and WhiteFlash, which sets playDeath once health
 * runs out. The next Update then calls Death, and Revive later restores movement, health and
 * physics.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class HeavyAxe : MonoBehaviour
{
    public float maxHealth;
    public float currentHealth;

    public AudioClip bodyHitSound;
    AudioSource audioSource;
    public ParticleSystem reviveParticles;

    public GameObject bloodSplatter;

    public bool isDamaged;

    public Material materialSolidWhite;
    public Material materialAttackYellow;
    Material materialBase;

    SpriteRenderer sprite;
    EnemyHealth health;
    SaveLoad saveLoad;

    /// <summary>
    /// Starts true so Attack cannot fire before StartDelay clears it.
    /// </summary>
    public bool isMidAttack = true;

    public GameObject player;
    public Rigidbody2D body2D;
    public Animator myAnim;
    AIPath aiPath;
    public AIDestinationSetter destinationSetter;

    public float attackDistance;

    Vector3 target;

    /// <summary>
    /// True while ExecuteAttack swaps in the yellow material, so WhiteFlash leaves the material
    /// alone and the telegraph stays visible.
    /// </summary>
    bool isFlashing;

    public GameObject groundSlamExplosion;

    private void Start()
    {
        isMidAttack = true;
        aiPath = GetComponent<AIPath>();
        health = GetComponent<EnemyHealth>();
        saveLoad = GameManager.instance.saveLoad;
        player = GameObject.Find("PlayerGround");
        destinationSetter.target = player.transform;
        aiPath.zPosition = Random.Range(-0.01f, 0.01f);

        // Health is fixed at 240 here, overriding any inspector value, and is copied into
        // EnemyHealth before StartFunc runs.
        maxHealth = 240;
        currentHealth = maxHealth;

        sprite = GetComponent<SpriteRenderer>();
        materialBase = sprite.material;

        health.maxHP = maxHealth;
        health.StartFunc();

        audioSource = GetComponent<AudioSource>();

        StartCoroutine("StartDelay");
    }

    IEnumerator StartDelay()
    {
        aiPath.canMove = false;
        aiPath.canSearch = false;
        yield return new WaitForSeconds(0.5f);
        // isAlive only turns true after 0.5 s, so projectiles landing earlier are ignored by
        // OnTriggerEnter2D.
        health.isAlive = true;
        float randomStartDelay = Random.Range(2f, 4f);
        // A random 2 to 4 s pause, so enemies spawned together start moving at different times.
        yield return new WaitForSeconds(randomStartDelay);
        aiPath.canMove = true;
        aiPath.canSearch = true;
        isMidAttack = false;
    }

    void Update()
    {
        if (health.isAlive)
        {
            if (aiPath.canMove && !isDamaged)
            {
                Move();
            }
            Attack();

            if (health.playDeath)
            {
                Death();
            }
        }
        else if(currentHealth <= 0)
        {
            // Once dead, keeps forcing the same animation state that Death sets, so nothing else
            // overrides it.
            myAnim.SetInteger("ActionNum", 3);
        }
    }

    private void Move()
    {
        myAnim.enabled = true;

        // Facing follows horizontal velocity; at zero x velocity the previous facing is kept.
        if (body2D.velocity.x > 0)
        {
            transform.localScale = new Vector3(1, 1, 1);
        }
        else if (body2D.velocity.x < 0)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
        myAnim.SetInteger("ActionNum", 1);
    }
    private void Attack()
    {
        // Triggers within 1.5 times the pathfinder's end-reached distance; with 1 unit, the player
        // must be under 1.5 away. isMidAttack blocks retriggering while ExecuteAttack runs, and
        // the stop-then-start by name replaces any leftover instance.
        if(Vector3.Distance(player.transform.position, transform.position) < aiPath.endReachedDistance * 1.5f && isMidAttack == false)
        {
            StopCoroutine("ExecuteAttack");
            StartCoroutine("ExecuteAttack");
        }
    }
    private IEnumerator ExecuteAttack()
    {
        aiPath.canMove = false;
        aiPath.canSearch = false;
        isMidAttack = true;
        isFlashing = true;
        body2D.velocity = Vector3.zero;
        if(player.transform.position.x < transform.position.x)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(1, 1, 1);
        }
        myAnim.SetInteger("ActionNum", 4);
        //attack animation

        yield return new WaitForSeconds(0.1f);
        // After a 0.1 s lead, the sprite goes yellow, base, yellow, base, 0.05 s apart, to
        // telegraph the attack.
        sprite.material = materialAttackYellow;
        yield return new WaitForSeconds(0.05f);
        sprite.material = materialBase;
        yield return new WaitForSeconds(0.05f);
        sprite.material = materialAttackYellow;
        yield return new WaitForSeconds(0.05f);
        sprite.material = materialBase;

        isFlashing = false;
        myAnim.SetInteger("ActionNum", 0);

        // Cooldown of 3 to 6 s before moving and attacking again; afterwards the target is reset
        // to the player.
        float rngAttackTime = Random.Range(3f, 6f);
        yield return new WaitForSeconds(rngAttackTime);
        aiPath.canMove = true;
        aiPath.canSearch = true;
        isMidAttack = false;
        destinationSetter.target = player.transform;
    }

    public void SpawnExplosion()
    {
        FindObjectOfType<CameraController>().ScreenShake(0.3f, 0.2f);
        // localScale.x is 1 or -1, so the explosion spawns one unit ahead of the facing direction,
        // alongside a light camera shake.
        Instantiate(groundSlamExplosion, transform.position + new Vector3(transform.localScale.x, 0, 0), Quaternion.identity);
    }

    public void Hit(float damage, Vector3 pushbackDir)
    {
        // With relic 25 held, any single hit of at least half max health (120 of 240) is
        // quadrupled; 150 damage becomes 600.
        if(GameManager.instance.runSettings.currentRelics.Contains(25))
        {
            if(damage >= maxHealth / 2)
            {
                damage *= 4;
            }
        }
        currentHealth -= damage;
        health.UpdateHpBar(currentHealth);
        //audio
        audioSource.pitch = Random.Range(0.9f, 1.1f);
        audioSource.PlayOneShot(bodyHitSound);

        // Each hit starts its own WhiteFlash; overlapping flashes each restore material, color and
        // velocity when they end.
        StartCoroutine(WhiteFlash(pushbackDir));
    }

    IEnumerator WhiteFlash(Vector3 pushbackDir)
    {
        // isDamaged pauses Move in Update for the 0.2 s flash.
        isDamaged = true;
        // Knockback applies only mid-attack. pushbackDir points from this enemy toward the
        // projectile's parent, so negating it pushes the body away from the source at speed 1.3.
        if(isMidAttack == true)
        {
            body2D.velocity = pushbackDir * -1.3f;
        }
        if (isFlashing == false)
        {
            sprite.material = materialSolidWhite;
        }
        sprite.color = GameManager.instance.hitColors[Random.Range(0, GameManager.instance.hitColors.Length)];
        yield return new WaitForSeconds(0.2f);
        isDamaged = false;
        if (isFlashing == false)
        {
            sprite.material = materialBase;
        }
        sprite.color = Color.white;
        body2D.velocity = Vector3.zero;

        // Death is requested after the flash rather than in Hit, so the killing blow still shows
        // its flash; Update acts on playDeath next frame.
        if(currentHealth <= 0 && health.isAlive)
        {
            health.playDeath = true;
        }

    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
        {
            if (health.isAlive)
            {
                health.lastDamagedBy = other.tag;
                // Damage is the x component of the PlayerDamage result; the direction points to
                // the projectile's parent, not the projectile itself.
                Hit(other.GetComponent<PlayerDamage>().ReturnDamage(transform.position).x, (other.transform.parent.position - transform.position).normalized);
            }
        }
    }

    void Death()
    {
        GameManager.instance.EnemyKilled(3); //3 = HeavyAxe
        sprite.material = materialBase;
        myAnim.enabled = true;
        myAnim.SetInteger("ActionNum", 3);
        health.isAlive = false;
        // Turning simulation off stops the body's physics and collisions until ReviveInum turns it
        // back on.
        body2D.simulated = false;

        //blood
        for (int i = 0; i < 3; i++)
        {
            // Three splatters, each 0.2 to 0.6 up and right of the body, delayed 0, 0.1 and 0.2 s.
            Vector3 spawnPos = new Vector3(transform.position.x + Random.Range(0.2f, 0.6f), transform.position.y + Random.Range(0.2f, 0.6f), 0);
            Pooler.instance.BloodSplatter(spawnPos, transform.position, i * 0.1f, new Color(0.67451f, 0.196f, 0.196f));
        }

        //stop attack
        StopCoroutine("ExecuteAttack");
        aiPath.canMove = false;
        aiPath.canSearch = false;
        health.isAlive = false;

        // The integer range gives -1 to 3; only 1 to 3 spawn that many coins, so coins drop with a
        // 3 in 5 chance.
        int rngDrop = Random.Range(-1, 4);
        if (rngDrop > 0)
        {
            GameManager.instance.GetComponent<Currency>().SpawnCoins(transform.position, rngDrop);
        }

        // Roughly a 20% chance of a health drop.
        if (Random.Range(0f, 1f) > 0.8f)
        {
            GameManager.instance.GetComponent<PowerUpManager>().DropHealth(transform.position, false);
        }

    }
    public void Revive()
    {
        StartCoroutine(ReviveInum());
    }

    private IEnumerator ReviveInum()
    {
        // Reports the revival with the same id that Death passes to EnemyKilled.
        GameManager.instance.EnemyRevived(3);
        ParticleSystem.EmissionModule emission = reviveParticles.emission;
        emission.enabled = true;
        // Holding isMidAttack true blocks Attack until revival finishes.
        isMidAttack = true;
        yield return new WaitForSeconds(0.4f);
        sprite.material = materialSolidWhite;
        yield return new WaitForSeconds(0.1f);
        // Health is refilled 0.5 s in while the sprite is white; 3 s more pass before the enemy is
        // alive and moving again.
        currentHealth = maxHealth;
        health.RefillHpBar(maxHealth);
        myAnim.SetInteger("ActionNum", 5);
        yield return new WaitForSeconds(2f);
        emission.enabled = false;
        yield return new WaitForSeconds(1f);
        emission.enabled = false;
        sprite.material = materialBase;
        health.isAlive = true;
        health.playDeath = false;
        health.isBeingRevived = false;
        aiPath.canMove = true;
        aiPath.canSearch = true;
        body2D.simulated = true;
        isMidAttack = false;
        aiPath.canMove = true;
    }
}
