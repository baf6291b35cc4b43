/*
 * Drives a melee enemy that chases the object named "PlayerGround", flashes yellow as a warning,
 * then dashes at it, and can be hit by player projectiles, die and be revived. Start wires up
 * components and calls StartDelay, which sets health.isAlive. Update does nothing until then, and
 * afterwards runs movement, the attack check and the death check every frame. Hit cancels every
 * running coroutine and runs WhiteFlash, which sets health.playDeath once health is gone, so Death
 * runs on the next Update.
 */
using UnityEngine;
using System.Collections;
using Pathfinding;

public class BasicKnight : MonoBehaviour
{
    [Header("Health")]
    public float maxHealth;
    public float currentHealth;

    public GameObject bloodSplatter;
    public ParticleSystem reviveParticles;
    public bool isDamaged;

    [Space(10)]
    [Header("Sound")]
    public AudioClip bodyHitSound;
    public AudioClip deathSound;
    public AudioClip deathSound2;
    AudioSource audioSource;

    [Space(10)]
    [Header("Materials")]

    public Material materialSolidRed;
    public Material materialAttackYellow;
    Material materialBase;
    public Material materialSolidWhite;

    private SpriteRenderer sprite;
    private EnemyHealth health;
    private SaveLoad saveLoad;

    [Space(10)]
    [Header("Movement")]
    GameObject player;
    Rigidbody2D body2D;
    Animator myAnim;
    AIPath aiPath;
    public AIDestinationSetter destinationSetter;

    [Space(10)]
    [Header("Attacking")]
    public float attackDistance;
    public bool isMidAttack;
    Vector3 target;
    Vector3 lastPosition;
    /// <summary>
    /// Holds a prefab in the inspector. SpawnRandomLocation replaces it with the spawned instance,
    /// and ExecuteAttack later walks to that instance after a dash.
    /// </summary>
    public GameObject randomPosition;
    public float additionalAttackCooldown;
    /// <summary>
    /// Set by Hit and cleared at the end of WhiteFlash, 1.4 s later. While it is set, Attack starts
    /// nothing.
    /// </summary>
    bool isBeingHit;


    private void Start()
    {
        myAnim = GetComponent<Animator>();
        body2D = GetComponent<Rigidbody2D>();
        aiPath = GetComponent<AIPath>();
        health = GetComponent<EnemyHealth>();
        saveLoad = GameManager.instance.saveLoad;


        player = GameObject.Find("PlayerGround");
        destinationSetter.target = player.transform;
        aiPath.zPosition = UnityEngine.Random.Range(-0.01f, 0.01f);
        SpawnRandomLocation();


        // Overrides any inspector value. It must be set before health.maxHP is copied and
        // StartFunc runs below.
        maxHealth = 120f;
        currentHealth = maxHealth;

        sprite = GetComponent<SpriteRenderer>();
        materialBase = sprite.material;

        health.maxHP = maxHealth;
        health.StartFunc();

        audioSource = GetComponent<AudioSource>();

        StartCoroutine("StartDelay");
    }

    private void SpawnRandomLocation()
    {
        Vector3 pos = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f), transform.position.z);
        randomPosition = Instantiate(randomPosition, player.transform.position + pos, Quaternion.identity);
        randomPosition.transform.SetParent(player.transform);
    }

    public int enemyTypeID = 1;

    IEnumerator StartDelay()
    {
        // Holds the knight still for 0.5 s. health.isAlive only becomes true afterwards, so Update
        // ignores the knight until then.
        aiPath.canMove = false;
        yield return new WaitForSeconds(0.5f);
        aiPath.canMove = true;
        health.isAlive = true;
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
    }

    void Move()
    {
        myAnim.enabled = true;

        // Exact equality with the previous frame's position means the path did not move the knight
        // this frame. In that case it idles (ActionNum 0) and turns toward the player.
        if (transform.position == lastPosition)
        {
            myAnim.SetInteger("ActionNum", 0);
            if (transform.position.x - player.transform.position.x < 0)
            {
                LocalScale(true);
            }
            else
            {
                LocalScale(false);
            }
        }
        else
        {
            myAnim.SetInteger("ActionNum", 1);
        }
        lastPosition = transform.position;
    }

    void LocalScale(bool lookRight)
    {
        if (aiPath.isStrafing)
        {
            // A negative difference means the player is to the right, so the knight faces right
            // with scale (1,1,1). A positive difference gives scale (-1,1,1).
            if (transform.position.x - player.transform.position.x < 0)
            {
                lookRight = true;
            }
            else
            {
                lookRight = false;
            }
        }

        if (lookRight)
        {
            transform.localScale = new Vector3(1, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
    }

    void Attack()
    {
        // Fires inside three times the path's end distance, so 0.5 gives 1.5 units. isMidAttack
        // stays true through the dash and the cooldown, so this starts one attack per cycle.
        if (Vector3.Distance(player.transform.position, transform.position) < aiPath.endReachedDistance * 3 && !isMidAttack && !isBeingHit)
        {
            StopCoroutine("ExecuteAttack");
            StartCoroutine("ExecuteAttack");
        }
    }

    IEnumerator ExecuteAttack()
    {
        aiPath.canMove = false;
        isMidAttack = true;
        myAnim.SetInteger("ActionNum", 2);
        body2D.velocity = Vector3.zero;
        //frame
        sprite.material = materialAttackYellow;
        yield return new WaitForSeconds(0.05f);
        sprite.material = materialBase;
        yield return new WaitForSeconds(0.05f);
        sprite.material = materialAttackYellow;
        yield return new WaitForSeconds(0.05f);
        sprite.material = materialBase;
        //dash
        yield return new WaitForSeconds(0.25f);
        target = player.transform.position;
        // Scaling by 500 and then clamping to 10 gives a dash speed of 10 for any distance above
        // 0.02 units. A player 3 units away gives 1500, clamped to 10, so the knight covers up to
        // 4 units in the 0.4 s dash.
        Vector3 dir = (target - transform.position) * 500;

        LocalScale(dir.x > 0 ? true : false);

        body2D.velocity = Vector3.ClampMagnitude(dir, 10);

        yield return new WaitForSeconds(0.4f);
        myAnim.SetInteger("ActionNum", 1);
        body2D.velocity = Vector3.zero;
        aiPath.canMove = true;

        if (randomPosition != null)
        {
            destinationSetter.target = randomPosition.transform;
        }

        // The cooldown is 4 to 6 s plus additionalAttackCooldown, for example 5 + 1 = 6 s. Only
        // then does isMidAttack clear and the knight chase the player again.
        float randomCooldown = UnityEngine.Random.Range(4f, 6f);
        randomCooldown += additionalAttackCooldown;
        yield return new WaitForSeconds(randomCooldown);
        isMidAttack = false;
        aiPath.isStrafing = false;
        destinationSetter.target = player.transform;
    }

    public void Hit(float damage, Vector3 pushbackDir)
    {


        // With relic 25, any single hit of at least half max health is quadrupled. With maxHealth
        // 120, a 60-point hit becomes 240.
        if (GameManager.instance.runSettings.currentRelics.Contains(25) && damage >= maxHealth / 2)
        {
            damage *= 4f;
        }

        currentHealth -= damage;

        health.UpdateHpBar(currentHealth);

        audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        audioSource.PlayOneShot(bodyHitSound);

        // Stops every coroutine on this component, including a dash or cooldown in progress. For
        // that reason isMidAttack and the destination are reset below.
        StopAllCoroutines();

        StartCoroutine(WhiteFlash(pushbackDir));

        isBeingHit = true;
        isMidAttack = false;
        destinationSetter.target = player.transform;
    }

    IEnumerator WhiteFlash(Vector3 pushbackDir)
    {
        myAnim.SetInteger("ActionNum", 1);
        // pushbackDir points from the knight toward the projectile's parent, so multiplying by -2
        // shoves the knight away at speed 2.
        body2D.velocity = pushbackDir * -2;
        myAnim.enabled = false;

        isDamaged = true;
        aiPath.canMove = false;
        sprite.material = materialSolidRed;

        sprite.color = GameManager.instance.hitColors[UnityEngine.Random.Range(0, GameManager.instance.hitColors.Length)];

        yield return new WaitForSeconds(0.2f);

        isDamaged = false;
        aiPath.canMove = true;

        body2D.velocity = Vector3.zero;
        sprite.material = materialBase;
        sprite.color = Color.white;

        // Death is requested through health.playDeath instead of being called here, so Update runs
        // it on the next frame. The isAlive check stops a later hit from requesting it again.
        if (currentHealth <= 0 && health.isAlive == true)
        {
            health.playDeath = true;
        }
        else
            myAnim.SetInteger("ActionNum", 1);

        // isBeingHit stays set for 1.2 s after the flash, so the knight cannot attack for 1.4 s
        // after any hit.
        yield return new WaitForSeconds(1.2f);
        isBeingHit = false;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
        {
            if (health.isAlive)
            {
                health.lastDamagedBy = other.tag;
                // Only the x component of ReturnDamage is used as damage.
                Hit(other.GetComponent<PlayerDamage>().ReturnDamage(transform.position).x, (other.transform.parent.position - transform.position).normalized);
            }
        }
    }

    void Death()
    {
        GameManager.instance.Freeze(0.025f);
        GameManager.instance.EnemyKilled(enemyTypeID);

        sprite.material = materialBase;
        myAnim.enabled = true;
        myAnim.SetInteger("ActionNum", 3);
        health.isAlive = false;

        body2D.simulated = false;
        audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
        {
            audioSource.PlayOneShot(deathSound);
        }
        else
        {
            audioSource.PlayOneShot(deathSound2);
        }

        for (int i = 0; i < 3; i++)
        {
            Vector3 spawnPos = new Vector3(transform.position.x + UnityEngine.Random.Range(0.2f, 0.6f), transform.position.y + UnityEngine.Random.Range(0.2f, 0.6f), 0);
            Pooler.instance.BloodSplatter(spawnPos, transform.position, i * 0.1f, new Color(0.67451f, 0.196f, 0.196f));
        }


        aiPath.canMove = false;
        aiPath.canSearch = false;
        health.isAlive = false;

        // Range(-4, 3) returns an integer from -4 to 2. Coins drop only on 1 or 2, which is 2 of 7
        // equally likely values.
        int randInt = UnityEngine.Random.Range(-4, 3);
        if (randInt > 0)
        {
            GameManager.instance.GetComponent<Currency>().SpawnCoins(transform.position, randInt);
        }

        if (UnityEngine.Random.Range(0f, 1f) > 0.9f)
        {
            GameManager.instance.GetComponent<PowerUpManager>().DropHealth(transform.position, false);
        }
    }

    public void Revive()
    {
        StartCoroutine(ReviveInum());
    }

    IEnumerator ReviveInum()
    {
        GameManager.instance.EnemyRevived(1);
        var emission = reviveParticles.emission;
        emission.enabled = true;
        isMidAttack = true;

        yield return new WaitForSeconds(0.4f);
        sprite.material = materialSolidWhite;

        yield return new WaitForSeconds(0.1f);

        health.RefillHpBar(maxHealth);
        myAnim.SetInteger("ActionNum", 4);
        yield return new WaitForSeconds(1f);

        emission.enabled = false;

        yield return new WaitForSeconds(0.5f);
        emission.enabled = false;

        sprite.material = materialBase;

        currentHealth = maxHealth;
        health.isAlive = true;
        health.playDeath = false;
        health.isBeingRevived = false;
        aiPath.canMove = true;
        aiPath.canSearch = true;
        body2D.simulated = true;
        yield return new WaitForSeconds(1f);
        isMidAttack = false;
    }
}
