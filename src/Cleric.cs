/*
 * Runs a support enemy that roams between random walkable points. When its ability cooldown
 * reaches zero and GameManager.enemyListDead is not empty, it aims a beam at a dead enemy from
 * that list. Start spawns the roam marker and calls StartDelay, whose setting of health.isAlive
 * lets Update run movement, the ability check and the death check every frame. Hit cancels every
 * coroutine, releases the claimed target, plays WhiteFlash and sends the cleric to a new point. A
 * revived cleric waits 3 s before its next ability.
 */
using UnityEngine;
using System.Collections;
using Pathfinding;

public class Cleric : MonoBehaviour
{
    public float maxHealth;
    public float currentHealth;
    public AudioClip bodyHitSound;
    public AudioClip deathSound;
    public AudioClip deathSound2;
    AudioSource audioSource;
    public float abilityCoolDown = 2f;
    public GameObject bloodSplatter;
    public bool isDamaged;
    public Material materialSolidRed;
    Material materialBase;

    private SpriteRenderer sprite;
    public EnemyHealth health;
    private SaveLoad saveLoad;

    public Material materialSolidWhite;
    public ParticleSystem reviveParticles;

    [Space(10)]
    GameObject player;
    public Rigidbody2D body2D;
    public Animator myAnim;
    public AIPath aiPath;
    public AIDestinationSetter destinationSetter;

    [Space(10)]
    public float attackDistance;
    public bool isMidAttack;
    Vector3 target;
    public GameObject randomPosition;
    public GameObject textX2Prefab;
    /// <summary>
    /// The enemy the beam is aimed at. While doneReviving is false this enemy is claimed, and it
    /// must be released if the beam is cut short.
    /// </summary>
    EnemyHealth enemy;
    bool doneReviving = true;

    [Space(10)]
    public ParticleSystem reviveBeam;
    public ParticleSeek particleSeek;

    void Start()
    {
        saveLoad = GameManager.instance.saveLoad;

        randomPosition = Instantiate(randomPosition, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
        destinationSetter.target = randomPosition.transform;
        aiPath.zPosition = UnityEngine.Random.Range(-0.01f, 0.01f);

        // Overrides the inspector value before it is copied into health.maxHP.
        maxHealth = 160f;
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
        else
        {
            // Keeps playing the death animation (ActionNum 4) while the cleric is dead and out of
            // health.
            if (currentHealth <= 0)
                myAnim.SetInteger("ActionNum", 4);
        }
    }

    void Move()
    {
        myAnim.enabled = true;

        // Facing follows the sign of the steering target's world x coordinate, not its position
        // relative to the cleric.
        if (aiPath.steeringTarget.x > 0)
        {
            LocalScale(true);
        }
        else
        {
            LocalScale(false);
        }

        myAnim.SetInteger("ActionNum", 1);
    }

    void LocalScale(bool lookRight)
    {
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
        // Within 1 unit of its current destination the cleric idles and stops. canMove stays false
        // until ExecuteAttack or WhiteFlash turns it back on.
        if (Vector3.Distance(transform.position, destinationSetter.target.position) < 1 && !isMidAttack)
        {
            myAnim.SetInteger("ActionNum", 0);
            body2D.velocity = Vector3.zero;
            aiPath.canMove = false;
        }

        // The cooldown only counts down in frames where the ability does not start, so it can drop
        // below zero while no enemy is dead. The next death then triggers the ability at once.
        if (abilityCoolDown <= 0 && GameManager.instance.enemyListDead.Count > 0)
        {
            if (!isMidAttack)
            {
                StopCoroutine("ExecuteAttack");
                StartCoroutine("ExecuteAttack");
            }
        }
        else
        {
            abilityCoolDown -= Time.deltaTime;
        }
    }

    IEnumerator ExecuteAttack()
    {
        aiPath.canMove = false;
        isMidAttack = true;
        // enemy starts as this cleric and the loop below picks a target from the dead list.
        enemy = health;

        // Polls every 0.5 s; the target must be another enemy that has EnemyHealth, can be revived
        // and is not already being revived.
        while (enemy == null || enemy == health || enemy.canBeRevived == false || enemy.isBeingRevived == true)
        {
            if (GameManager.instance.enemyListDead.Count <= 0)
                enemy = health;
            else
                enemy = GameManager.instance.enemyListDead[UnityEngine.Random.Range(0, GameManager.instance.enemyListDead.Count)].GetComponent<EnemyHealth>();
            
            yield return new WaitForSeconds(0.5f);
        }

        // Claims the target so the selection loop, which skips enemies already being revived, will
        // not pick it again.
        enemy.isBeingRevived = true;

        doneReviving = false;
        float xDis = transform.position.x - enemy.transform.position.x;

        bool lookRight = true;

        // A target level with or to the left of the cleric (xDis >= 0) makes it face left.
        if (xDis >= 0)
        {
            lookRight = false;
        }

        LocalScale(lookRight);

        myAnim.SetInteger("ActionNum", 2);
        body2D.velocity = Vector3.zero;

        //CREATE BEAM

        var emission = reviveBeam.emission;
        emission.enabled = true;
        particleSeek.target = enemy.transform;

        yield return new WaitForSeconds(1f);
        // The cooldown is set here, 1 s into the beam. A hit during that first second leaves it at
        // or below zero, so another attempt can start as soon as isMidAttack clears.
        abilityCoolDown = UnityEngine.Random.Range(6f, 8f);
        doneReviving = true;

        emission.enabled = false;

        yield return new WaitForSeconds(1f);

        myAnim.SetInteger("ActionNum", 3);
        yield return new WaitForSeconds(1f);

        aiPath.canMove = true;
        // Moves the destination transform itself, normally the roam marker, to a new walkable
        // point.
        destinationSetter.target.position = GameManager.instance.GetRandomWalkableSMALL();

        isMidAttack = false;
    }

    public void Hit(float damage, Vector3 pushbackDir)
    {
        currentHealth -= damage;

        health.UpdateHpBar(currentHealth);
        audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        audioSource.PlayOneShot(bodyHitSound);

        // This also stops ExecuteAttack, so the beam must be switched off and the claim dropped
        // here by hand.
        StopAllCoroutines();
        var emission = reviveBeam.emission;
        emission.enabled = false;   

        if(doneReviving == false)
        {
            enemy.isBeingRevived = false;
        }

        StartCoroutine(WhiteFlash(pushbackDir));
        // Stays true until WhiteFlash ends 0.4 s later, so no new ability starts during the
        // knockback.
        isMidAttack = true;
        randomPosition.transform.position = GameManager.instance.GetRandomWalkableSMALL();
        
        if (randomPosition != null)
        {
            destinationSetter.target = randomPosition.transform;
        }
    }

    IEnumerator WhiteFlash(Vector3 pushbackDir)
    {
        myAnim.SetInteger("ActionNum", 1);
        // Pushes the cleric away from the projectile's parent at twice the unit direction.
        body2D.velocity = pushbackDir * -2;

        myAnim.enabled = false;

        isDamaged = true;
        aiPath.canMove = false;
        sprite.material = materialSolidRed;

        yield return new WaitForSeconds(0.2f);

        isDamaged = false;
        aiPath.canMove = true;

        body2D.velocity = Vector3.zero;
        sprite.material = materialBase;

        // Death runs from Update on the next frame. The isAlive check keeps it from being
        // requested twice.
        if (currentHealth <= 0 && health.isAlive == true)
        {
            health.playDeath = true;
        }
        else
            myAnim.SetInteger("ActionNum", 1);



        yield return new WaitForSeconds(0.2f);
        isMidAttack = false;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
        {
            if (health.isAlive)
            {
                Vector2 newDamage = other.GetComponent<PlayerDamage>().ReturnDamage(transform.position);
                Hit(newDamage.x, (other.transform.parent.position - transform.position).normalized);
            }
        }
    }

    void Death()
    {
        // Type 4 is passed directly here, and also to EnemyRevived below.
        GameManager.instance.EnemyKilled(4);
        var emission = reviveBeam.emission;
        emission.enabled = false;

        // Releases a claimed enemy whose beam had not finished, so it can be selected again.
        if (doneReviving == false)
        {
            enemy.isBeingRevived = false;
        }
        sprite.material = materialBase;
        myAnim.enabled = true;
        myAnim.SetInteger("ActionNum", 4);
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


        // Range(-1, 4) returns an integer from -1 to 3. Coins drop on 1, 2 or 3, which is 3 of 5
        // equally likely values.
        int randInt = UnityEngine.Random.Range(-1, 4);
        if (randInt > 0)
        {
            GameManager.instance.GetComponent<Currency>().SpawnCoins(transform.position, randInt);
        }

        // About a 10% chance of a health drop.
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
        GameManager.instance.EnemyRevived(4);

        var emission = reviveParticles.emission;
        emission.enabled = true;

        isMidAttack = true;

        yield return new WaitForSeconds(0.4f);
        sprite.material = materialSolidWhite;

        yield return new WaitForSeconds(0.1f);

        // Health and the bar are restored before the revive animation, 0.5 s into the sequence.
        currentHealth = maxHealth;
        health.RefillHpBar(maxHealth);
        myAnim.SetInteger("ActionNum", 5);
        yield return new WaitForSeconds(2f);

        emission.enabled = false;

        yield return new WaitForSeconds(1f);

        emission.enabled = false;

        sprite.material = materialBase;

        // 3.5 s after Revive the cleric is live again, with a 3 s ability cooldown and a fresh
        // roam point.
        health.isAlive = true;
        health.playDeath = false;
        health.isBeingRevived = false;
        aiPath.canMove = true;
        aiPath.canSearch = true;
        body2D.simulated = true;
        abilityCoolDown = 3f;
        isMidAttack = false;

        aiPath.canMove = true;
        randomPosition.transform.position = GameManager.instance.GetRandomWalkableSMALL();
        destinationSetter.target = randomPosition.transform;
    }
}
