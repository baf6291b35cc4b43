/*
 * Drives one melee enemy in Unity that paths toward the player, winds up, throws a pitchforks
 * projectile, then paths to that projectile to pick it back up before it can attack again. The
 * flags isMidAttack, hasWeapon and isBeingHit are shared by the coroutines and decide when Attack
 * may start, when movement resumes and who reopens the attack gate. Hits run through Hit and
 * WhiteFlash, and death is only flagged there; Update then calls Death. Revive restores the enemy
 * with doubled maximum health.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PitchforksGuy : MonoBehaviour
{
    public AudioClip bodyHitSound;
    public AudioClip deathSound;
	public AudioClip deathSound2;
    public AudioClip pickUpSound;

    public AudioSource audioSource;
    public float maxHealth;
    public float currentHealth;
    public bool isDamaged;
    public Material materialSolidRed;
    public Material materialAttackYellow;
    /// <summary>
    /// Captured from the sprite in Start and put back after every yellow, red or white flash.
    /// </summary>
    private Material materialBase;
    public SpriteRenderer sprite;
    public Material materialSolidWhite;

    public ParticleSystem reviveParticles;

    public Animator myAnim;
    public EnemyHealth health;
    public Rigidbody2D body2D;
    public Pathfinding.AIPath aiPath;
    public Pathfinding.AIDestinationSetter destinationSetter;

    private SaveLoad saveLoad;

    public GameObject bloodSplatter;

    public GameObject player; //is assigned in Start
    public GameObject pitchForksPrefab;
    public Transform projectileSpawnPosition;

    public float attackDistance;
    /// <summary>
    /// Gate for Attack: true blocks new attacks. It is set at spawn, in StartAttack and in
    /// ReviveInum, and cleared by the spawn delay, the weapon search, hit recovery or revive.
    /// </summary>
    public bool isMidAttack;
    Vector3 target;

    public GameObject pitchforks;
    /// <summary>
    /// False from the throw in ExecuteAttack until the pickup trigger, and SearchForWeapon polls
    /// it.
    /// </summary>
    bool hasWeapon = true;
    bool isMovingTowardsWeapon;
    /// <summary>
    /// Set by Hit and cleared by WhiteFlash, so no attack starts while knockback is playing.
    /// </summary>
    bool isBeingHit;

    void Start()
    {
        saveLoad = GameManager.instance.saveLoad;
        isMidAttack = true;
        player = GameObject.Find("Player");
        destinationSetter.target = player.transform;
        aiPath.zPosition = UnityEngine.Random.Range(-0.01f, 0.01f); // so projectiles can partially go around it
        aiPath.canMove = false;
        myAnim.SetBool("HasWeapon", true);
        // The inspector value is overwritten with 60 here, and each revive doubles it.
        maxHealth = 60;
        currentHealth = maxHealth;
        materialBase = sprite.material;
        health.maxHP = maxHealth;
        health.StartFunc();



        StartCoroutine(StartIEnum());

    }

    IEnumerator StartIEnum()
    //needed to stop health from running the death animation when the enemy is being spawned in
    {
        health.isAlive = false;
        yield return new WaitForSeconds(0.2f);
        health.isAlive = true;
        // Together with the 0.2 s above, the enemy stands still for 2.3 to 3.3 s after spawning.
        float waitTime = UnityEngine.Random.Range(2.1f, 3.1f);
        yield return new WaitForSeconds(waitTime);
        isMidAttack = false;
        aiPath.canMove = true;
        myAnim.SetInteger("ActionNum", 1);
    }

    void Update()
    {
        if (health.isAlive == true)
        {
            Attack();


            if (health.playDeath == true)
            {
                Death();
            }
        }
    }

    void Attack()
    {
        //i made this ridiculously large because it would cancel the attack before the animation would play out correctly
        if (Vector3.Distance(player.transform.position, transform.position) < aiPath.endReachedDistance * 11 && isMidAttack == false && isBeingHit == false)
        {
            // StopCoroutine by name only matches coroutines started by name, which is why
            // StartAttack is started with a string here and stopped with one in Hit.
            StopCoroutine("StartAttack");
            StartCoroutine("StartAttack");
        }
    }

    IEnumerator StartAttack()
    {
        aiPath.canMove = false;
        isMidAttack = true;
        myAnim.SetInteger("ActionNum", 2);
        body2D.velocity = Vector3.zero;
        target = player.transform.position;
        // Faces the player by mirroring the x scale, using the sign of the horizontal offset from
        // the spawn point.
        if ((target - projectileSpawnPosition.position).x < 0)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }

        else
        {
            transform.localScale = new Vector3(1, 1, 1);
        }

        // Two 0.05 s yellow blinks telegraph the attack. isMidAttack is left true; only
        // SearchForWeapon or WhiteFlash clears it.
        sprite.material = materialAttackYellow;
        yield return new WaitForSeconds(0.05f);
        sprite.material = materialBase;
        yield return new WaitForSeconds(0.05f);
        sprite.material = materialAttackYellow;
        yield return new WaitForSeconds(0.05f);
        sprite.material = materialBase;

    }
    /// <summary>
    /// No method in this class calls it. It re-reads the player position, so the aim follows
    /// movement during the wind-up, and it throws the weapon and starts the search.
    /// </summary>
    void ExecuteAttack()
    {
        target = player.transform.position;
        var dir = target - projectileSpawnPosition.position;

        if (dir.x < 0)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }

        else
        {
            transform.localScale = new Vector3(1, 1, 1);
        }

        pitchforks = Instantiate(pitchForksPrefab, projectileSpawnPosition.position, Quaternion.identity);
        var pitchforksRB2D = pitchforks.GetComponent<Rigidbody2D>();


        // Speed is fixed at 9, so a direction of (3, 4) becomes (0.6, 0.8) × 9 = (5.4, 7.2).
        pitchforksRB2D.velocity = dir.normalized * 9;
        hasWeapon = false;
        myAnim.SetBool("HasWeapon", false);

        StartCoroutine(SearchForWeapon());




    }

    /// <summary>
    /// After 0.8 s plus 1 to 3 s it paths to the thrown weapon and polls every 0.3 s until the
    /// pickup trigger sets hasWeapon. After another 1 to 3 s it retargets the player and reopens
    /// the attack gate.
    /// </summary>
    IEnumerator SearchForWeapon()
    {
        yield return new WaitForSeconds(0.8f);
        myAnim.SetInteger("ActionNum", 0);
        yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
        isMovingTowardsWeapon = true;
        // Targets the first child of the thrown object, so the projectile prefab needs at least
        // one child.
        destinationSetter.target = pitchforks.transform.GetChild(0).transform;
        myAnim.SetInteger("ActionNum", 1);
        aiPath.canMove = true;

        while (hasWeapon == false)
        {
            yield return new WaitForSeconds(0.3f);
        }

        yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
        destinationSetter.target = player.transform; //just to be safe, reset it
        myAnim.SetInteger("ActionNum", 1);
        isMidAttack = false;
        aiPath.canMove = true;

    }

    void AttackMoveForward()
    {
        var dir = target - projectileSpawnPosition.position;
        // Lunges toward the wind-up target at a speed capped at 2, so an offset of (3, 4), length
        // 5, gives (1.2, 1.6).
        body2D.velocity = Vector3.ClampMagnitude(dir, 2f);
    }

    void CancelAttackMoveForward()
    {
        body2D.velocity = Vector3.zero;
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
        if ((other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged")) && health.isAlive == true)
        {
            health.lastDamagedBy = other.tag; //this is so i can track what killed a minion dog for achievements.
            var pushback = other.GetComponent<PlayerDamage>().ReturnDamage(this.transform.position);
            // The x of the returned vector is used as the damage. The direction points from the
            // enemy to the projectile's parent, and WhiteFlash multiplies it by -2 to push the
            // enemy away.
            Hit(pushback.x, (other.transform.parent.position - this.transform.position).normalized);
        }

        else if (other.CompareTag("EnemyCollectable") && other.transform.parent.gameObject == pitchforks.gameObject)
        {
            Destroy(pitchforks);
            hasWeapon = true;
            myAnim.SetBool("HasWeapon", true);
            myAnim.SetInteger("ActionNum", 0);
            // Movement stays off until SearchForWeapon re-enables it after its random delay.
            aiPath.canMove = false;
            isMovingTowardsWeapon = false;
            audioSource.PlayOneShot(pickUpSound);
        }
    }

    public void Hit(float damage, Vector3 pushbackDir)
    {
        // With relic 25, any hit of at least half the maximum health is quadrupled: at 60 max
        // health a hit of 30 deals 120, while 29 stays 29.
        if (GameManager.instance.runSettings.currentRelics.Contains(25))
        {
            if (damage >= (maxHealth / 2))
            {
                damage = damage * 4;
            }
        }
        currentHealth -= damage;
        health.UpdateHpBar(currentHealth);
        audioSource.pitch = UnityEngine.Random.Range(.9f, 1.1f);
        audioSource.PlayOneShot(bodyHitSound);


        // Interrupting the wind-up leaves isMidAttack true, so WhiteFlash or the weapon search
        // decides when attacks resume.
        StopCoroutine("StartAttack");
        StartCoroutine(WhiteFlash(pushbackDir));
        isBeingHit = true;





    }

    /// <summary>
    /// Applies knockback, freezes the animator and tints the sprite for 0.2 s, then flags death or
    /// restores movement.
    /// </summary>
    IEnumerator WhiteFlash(Vector3 pushbackDir)
    {
        body2D.velocity = pushbackDir * -2;
        myAnim.enabled = false;
        isDamaged = true;
        aiPath.canMove = false;
        sprite.material = materialSolidRed;
        sprite.color = GameManager.instance.hitColors[UnityEngine.Random.Range(0, GameManager.instance.hitColors.Length)];

        yield return new WaitForSeconds(0.2f);

        isDamaged = false;
        body2D.velocity = Vector3.zero;
        sprite.material = materialBase;
        sprite.color = Color.white;
        myAnim.enabled = true;

        // Death is only flagged here; Update calls Death on the next frame while the enemy is
        // alive.
        if (currentHealth <= 0 && health.isAlive == true)
        {

            health.playDeath = true;


        }


        // With the weapon in hand it idles 1.5 s before reopening the gate. Without it, the gate
        // is left to SearchForWeapon, and movement resumes only if the enemy was already heading
        // for the weapon.
        if (isMidAttack == true)
        {
            if (hasWeapon == true)
            {
                myAnim.SetInteger("ActionNum", 0);
                yield return new WaitForSeconds(1.5f);

                isMidAttack = false;
                myAnim.SetInteger("ActionNum", 1);
            }

            else
            {
                isBeingHit = false;
                if (isMovingTowardsWeapon == true)
                {
                    aiPath.canMove = true;
                }
                yield break;
            }
        }

        // Reached when no attack was in progress, or after the 1.5 s pause.
        isBeingHit = false;
        aiPath.canMove = true;
    }



    void Death()
    {
        GameManager.instance.Freeze(0.025f);

        // Ends any pending search, flash or wind-up so none of them re-enables movement on the
        // corpse.
        StopAllCoroutines();
        GameManager.instance.EnemyKilled(2);
        sprite.material = materialBase;
        myAnim.enabled = true;
        myAnim.SetInteger("ActionNum", 4);
        health.isAlive = false;
        body2D.simulated = false;
        // A carried weapon is dropped as a landed, unrotated copy of the projectile.
        if (hasWeapon == true)
        {
            pitchforks = Instantiate(pitchForksPrefab, projectileSpawnPosition.position, Quaternion.identity);
            pitchforks.GetComponent<Animator>().SetBool("HasHit", true);
            pitchforks.GetComponent<ProjectileRotation>().enabled = false;
            pitchforks.transform.rotation = Quaternion.Euler(0, 0, 0);
        }






        audioSource.pitch = UnityEngine.Random.Range(.9f, 1.1f);

        if (UnityEngine.Random.Range(0f, 1f) < 0.5f)    //custom deathsound anim events were causing errors for some reason
        {
            audioSource.PlayOneShot(deathSound);
        }
        else
        {
            audioSource.PlayOneShot(deathSound2);
        }
        // Three splatters, each offset 0.2 to 0.6 up and right, with 0, 0.1 and 0.2 passed as the
        // third argument.
        for (int i = 0; i < 3; i++)
        {
            var splatterPos = new Vector3(transform.position.x + UnityEngine.Random.Range(.2f, 0.6f), transform.position.y + UnityEngine.Random.Range(0.2f, 0.6f), 0);

            Pooler.instance.BloodSplatter(splatterPos, transform.position, i * 0.1f, new Color(0.67451f, 0.1960f, 0.1960f));
        }

        aiPath.canMove = false;
        aiPath.canSearch = false;
        health.isAlive = false;

        // The integer Range excludes its top, giving -2 to 2, so coins drop only on 1 or 2, a 2 in
        // 5 chance.
        int coinAmount = UnityEngine.Random.Range(-2, 3);

        if (coinAmount > 0)
        {
            GameManager.instance.GetComponent<Currency>().SpawnCoins(this.transform.position, coinAmount);
        }

        // Roughly a 10% chance of a health drop.
        if (UnityEngine.Random.Range(0f, 1f) > 0.9f)
        {
            GameManager.instance.GetComponent<PowerUpManager>().DropHealth(this.transform.position, false);
        }


    }

    public void Revive()
    {
        StartCoroutine(ReviveInum());
    }
    IEnumerator ReviveInum()
    {
        GameManager.instance.EnemyRevived(2);
        var emission = reviveParticles.emission;
        emission.enabled = true;
        // Set early so Attack cannot start during the revive animation; cleared 1 s after the
        // enemy is alive again, or by the weapon search if the weapon is still thrown.
        isMidAttack = true;
        yield return new WaitForSeconds(0.4f);
        sprite.material = materialSolidWhite;
        yield return new WaitForSeconds(0.1f);
        // Compounds on every revive: 60, then 120, then 240.
        maxHealth *= 2;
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
        aiPath.canMove = true;
        aiPath.canSearch = true;
        body2D.simulated = true;
        isBeingHit = false;
        health.isBeingRevived = false;
        yield return new WaitForSeconds(1f);
        // Death stopped every coroutine, so if the weapon is still thrown the search is started
        // again, and that search clears isMidAttack.
        if (hasWeapon == false)
        {
            StartCoroutine(SearchForWeapon());
            yield break;
        }
        isMidAttack = false;
        aiPath.canMove = true;
        destinationSetter.target = player.transform;
    }

}
