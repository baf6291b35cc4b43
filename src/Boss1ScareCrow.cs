/*
 * Runs the first boss fight as chained coroutines: StartBoss plays an intro and starts
 * SpawnZombies, which fires basic attacks until zombieCount is zero and then sets animation action
 * 4. RollingAttack, started through StartRollingAttack, ends in an exhausted spell and then
 * restarts SpawnZombies. The boss keeps its own health, seeded from EnemyHealth.maxHP.
 * maxDamageThisCycle caps how much damage one cycle can deal, and rolling makes the boss immune.
 * Relics read from GameManager scale health, damage and loot, and can switch the boss into a
 * second phase that fires more shots and alternates projectile prefabs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss1ScareCrow : MonoBehaviour
{

    /// <summary>
    /// Counter read by GetProjectile: after it is incremented, an even value picks projectile and
    /// an odd value picks projectileBlue in phase 1.
    /// </summary>
    private int currentProjectileInt = 1;

    public Animator myAnim;
    public Rigidbody2D body2D;
    Transform playerGround;
    public ParticleSystem particleSystem1;
    public ParticleSystem particleSystem2;
    public GameObject zombiePrefab;
    public int zombieCount;
    public CapsuleCollider2D damageCollider;
    public GameObject groundDamageCollider;
    public Material materialSolidWhite;
    Material materialBase;
    public SpriteRenderer sprite;

    public Material materialPhaseTwo;

    float maxHealth;
    public float health;
    public Animator progressBarAnim;
    public GameObject projectile;
    public GameObject projectileBlue;
    GameObject player;
    public GameObject gemPrefab;
    public GameObject explosionPrefab;
    public ScareCrowBounce scareCrowBounce;


    public GameObject newCamTarget;
    public CameraController cameraController;

    [Space(10)]
    [Header("Sound")]
    public AudioSource audioSource;
    public AudioClip deathAudio;
    public AudioClip hitSound1;
    public AudioClip hitSound2;
    public AudioClip fireballThrowSound;


    [Space(10)]
    [Header("Phases")]
    public GameObject phaseChangeExplosion;
    /// <summary>
    /// 0 is the normal phase and 1 the second phase; it only ever moves from 0 to 1.
    /// </summary>
    int currentPhase = 0;
    public Gradient torchGradientPhaseTwo;


    float maxDamageThisCycle = 10000; // This boss will take x amount of damage before she becomes exhasted
    public bool isRolling = false;
    /// <summary>
    /// Set when a hit is accepted and cleared by FlashInum after the next fixed update, so
    /// overlapping triggers in one physics step deal damage only once.
    /// </summary>
    bool isDamagedThisFrame;

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("Boss 1 start");
        player = FindObjectOfType<PlayerMovement>().gameObject;
        cameraController = FindObjectOfType<CameraController>();
        // Percentage relics scale the base HP, e.g. 1000 with relic 217 at 20 gives 1200, then
        // relic 248 at 10 gives 1080.
        maxHealth = GetComponent<EnemyHealth>().maxHP;
        if(GameManager.instance.runSettings.currentRelics.Contains(217))
        {
            maxHealth *= 1 + GameManager.instance.GetRelicValue(217) * 0.01f;
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(248))
        {
            maxHealth *= 1 - GameManager.instance.GetRelicValue(248) * 0.01f;
        }
        // Captured before any phase-two swap so that FlashInum restores whichever base material is
        // current.
        materialBase = sprite.material;
        health = maxHealth;


        // Relic 247 starts the fight already in phase two, with both torch particle systems
        // recoloured.
        if (GameManager.instance.runSettings.currentRelics.Contains(247) && currentPhase == 0)
        {
                currentPhase = 1;
                materialBase = materialPhaseTwo;
                sprite.material = materialPhaseTwo;

                var col = particleSystem1.colorOverLifetime;
                col.color = torchGradientPhaseTwo;
                col = particleSystem2.colorOverLifetime;
                col.color = torchGradientPhaseTwo;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // While rolling, facing follows horizontal velocity and RollingUp is set when moving
        // upward faster than 0.2.
        if (isRolling)
        {
            if (body2D.velocity.y > 0.2f)
            {
                myAnim.SetBool("RollingUp", true);
            } else
            {
                myAnim.SetBool("RollingUp", false);
            }

            if(body2D.velocity.x > 0f)
            {
                transform.localScale = new Vector3(1, 1, 1);
            } else
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }
        }
    }

    public void StartBoss()
    {
        StartCoroutine(StartEnum());
    }

    /// <summary>
    /// Intro timing: EnemyHealth.isAlive turns on after 7.4 s and the first zombie wave starts at
    /// 7.6 s.
    /// </summary>
    IEnumerator StartEnum()
    {
        yield return new WaitForSeconds(1.5f);
        cameraController.target = gameObject;
        GameManager.instance.musicManager.ChangeClip("BossMusic", 1f);
        yield return new WaitForSeconds(1f);
        myAnim.SetInteger("ActionNum", 1);
        yield return new WaitForSeconds(2.2f);
        yield return new WaitForSeconds(2.7f);
        cameraController.target = newCamTarget;
        GetComponent<EnemyHealth>().isAlive = true;
        progressBarAnim.SetInteger("ActionNum", 2);
        yield return new WaitForSeconds(0.2f);
        StartCoroutine("SpawnZombies");
    }

    /// <summary>
    /// One throw: after 1 s, action 2 plays for half a second, then the animator returns to action
    /// 1.
    /// </summary>
    IEnumerator BasicAttack()
    {
        yield return new WaitForSeconds(1f);
        myAnim.SetInteger("ActionNum", 2);
        yield return new WaitForSeconds(0.5f);
        myAnim.SetInteger("ActionNum", 1);
    }

    /// <summary>
    /// handNum 2 throws from the second torch; any other value throws from the first.
    /// </summary>
    public void SpawnAttackProjectile(int handNum)
    {
        Vector3 handPosition = particleSystem1.gameObject.transform.position;
        if (handNum == 2)
        {
            handPosition = particleSystem2.gameObject.transform.position;
        }

        Vector3 difference = player.transform.position - handPosition;
        // flip
        if (difference.x < 0)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        } else
        {
            transform.localScale = new Vector3(1, 1, 1);
        }

        // In phase 1, integer angleStep 45/3 = 15 with the -15 offset gives shots at -15, 0 and
        // +15 degrees around the aim line; phase 0 fires a single shot.
        int projectilesNum = 1;
        if(currentPhase == 1)
        {
            projectilesNum = 3;
        }

        // angle points away from the player; negating dir below turns each shot back toward the
        // player at speed 10.
        Vector3 directionVector = -difference.normalized;
        float rad = Mathf.Atan2(directionVector.y, directionVector.x);
        float angle = rad * Mathf.Rad2Deg;

        float angleStep = 45 / projectilesNum;

        for (int i = 0; i < projectilesNum; i++)
        {
            float plusAngle = (currentPhase == 1 ? -15 : 0) + angle + angleStep * i;
            Vector3 dir = new Vector3(Mathf.Cos(plusAngle * Mathf.Deg2Rad), Mathf.Sin(plusAngle * Mathf.Deg2Rad), 0);
            // Forcing the counter to 2 makes GetProjectile increment it to 3, so every shot here
            // is projectileBlue in phase 1 and projectile in phase 0.
            currentProjectileInt = 2;
            difference = -dir;
            GameObject projectile = Instantiate(GetProjectile(), handPosition, Quaternion.identity);
            projectile.GetComponent<Rigidbody2D>().velocity = difference.normalized * 10;
        }

        audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        audioSource.PlayOneShot(fireballThrowSound);
    }

    public void StartRollingAttack()
    {
        StartCoroutine("RollingAttack");
    }

    IEnumerator RollingAttack()
    {
        myAnim.SetInteger("ActionNum", 5);
        isRolling = true;
        Vector3 playerDirection = player.transform.position - transform.position;

        float speed = 10f;
        scareCrowBounce.currentSpeed = speed;

        body2D.velocity = playerDirection.normalized * (speed * 1.3f);

        // The roll lasts longer as health falls, e.g. at 50% health it lasts 15 * 0.5 + 9 = 16.5
        // s.
        float healthPercent = health / maxHealth;

        float rollingDuration = 15 * (1 - healthPercent) + 9; // up to 24 at 0ish health      from 9 up to 24

        float jumpAttackTimer = 0;

        // Every 2.3 s of rolling, action 6 is set for one frame and then returns to rolling action
        // 5.
        while (rollingDuration > 0)
        {
            jumpAttackTimer += Time.deltaTime;

            if (jumpAttackTimer >= 2.3f)
            {
                myAnim.SetInteger("ActionNum", 6);
                jumpAttackTimer = 0;
                yield return new WaitForEndOfFrame();
                myAnim.SetInteger("ActionNum", 5);
            } else
            {
                yield return null;
            }
            body2D.velocity += new Vector2(UnityEngine.Random.Range(-0.01f, 0.01f), UnityEngine.Random.Range(-0.01f, 0.01f));
            // Multiplying by 10000000 before clamping rescales any nonzero velocity to exactly
            // speed, so the small random nudge only changes direction and the initial 1.3x burst
            // lasts one frame.
            body2D.velocity = Vector3.ClampMagnitude(body2D.velocity * 10000000, speed);

            rollingDuration -= Time.deltaTime;

        }

        // Become exhasted
        maxDamageThisCycle = maxHealth;
        // Relic 227 shrinks the exhaustion damage cap from full maxHealth to its percentage of it,
        // e.g. a value of 30 allows 30% of maxHealth.
        if(GameManager.instance.runSettings.currentRelics.Contains(227))
        {
            maxDamageThisCycle = maxHealth * (GameManager.instance.GetRelicValue(227) * 0.01f);
        }
        myAnim.SetInteger("ActionNum", -2);
        body2D.velocity = Vector3.zero;
        isRolling = false;
        progressBarAnim.SetInteger("ActionNum", 1);
        yield return new WaitForSeconds(0.5f);
        body2D.velocity = Vector3.zero;

        float exhaustedDuration = 6;
        // Exhaustion ends after 6 s or as soon as the cap is used up; once the cap is spent, hits
        // are refused until the next roll resets it.
        while (maxDamageThisCycle > 0 && exhaustedDuration > 0)
        {
            exhaustedDuration -= Time.deltaTime;
            yield return null;
        }

        progressBarAnim.SetInteger("ActionNum", 2);
        myAnim.SetInteger("ActionNum", 1);

        // Spawn zombies after rolling
        yield return new WaitForSeconds(1f);
        StartCoroutine(SpawnZombies());
    }

    // Called from animation
    public void JumpAttackMidRoll()
    {
        // A jump event that arrives after the roll has ended does nothing.
        if(!isRolling)
        {
            return;
        }
        StartCoroutine(CircleFireballAttack(transform.position));

        cameraController.ScreenShake(0.2f, 0.3f);
    }

    public void CircleFireballs(Vector3 spawnPosition)
    {
        StartCoroutine(CircleFireballAttack(spawnPosition));
    }

    IEnumerator CircleFireballAttack(Vector3 spawnPosition)
    {
        // 24 shots spaced 360/24 = 15 degrees apart, from 15 to 360; rotating right about the down
        // axis and taking (x, z) gives (cos, sin) in the 2D plane, at speed 5.
        int maxProjectiles = 24;
        int maxCicles = 1;

        float plusAngle = 0;
        for (int i = 0; i < maxCicles; i++)
        {
            for (int j = 0; j < maxProjectiles; j++)
            {
                float angle = (360 / maxProjectiles) * (j + 1);
                GameObject projectile = Instantiate(GetProjectile(), spawnPosition, Quaternion.identity);
                Vector3 direction = Quaternion.AngleAxis(angle, Vector3.down) * Vector3.right;
                direction = new Vector3(direction.x, direction.z, 0);
                projectile.GetComponent<Rigidbody2D>().velocity = direction.normalized * 5;

            }
            plusAngle += 360 / (maxProjectiles * 2);
            yield return new WaitForSeconds(0.1f);

            yield return new WaitForSeconds(0.3f);
        }
    }

    GameObject GetProjectile()
    {
        // The counter increments on every call, so in phase 1 successive shots of a circle
        // alternate prefabs, while phase 0 always returns projectile.
        currentProjectileInt += 1;
        if(currentProjectileInt % 2 == 0 || currentPhase == 0)
        {
            return projectile;
        } else
        {
            return projectileBlue;
        }
    }


    IEnumerator SpawnZombies()
    {
        yield return new WaitForSeconds(1f);
        myAnim.SetInteger("ActionNum", 3);
        yield return new WaitForSeconds(0.5f);
        myAnim.SetInteger("ActionNum", 1);
        yield return new WaitForSeconds(2f);

        // zombieCount is only raised in Spawn; basic attacks repeat every 1.5 s until it is back
        // at zero.
        while(zombieCount > 0)
        {
            StartCoroutine(BasicAttack());
            yield return new WaitForSeconds(1.5f);
        }
        yield return new WaitForSeconds(1f);
        myAnim.SetInteger("ActionNum", 4);
    }

    public void SpawnZombiesCall()
    {
        StartCoroutine(Spawn());
    }

    IEnumerator Spawn()
    {
        yield return new WaitForSeconds(0.5f);

        // Fewer HP means more zombies, e.g. at 75% health round(20 * 0.25) + 10 = 15, spawned 0.02
        // s apart on random walkable points.
        float healthPercent = health / maxHealth;

        float upToValue = 20 * (1 - healthPercent); // from 10 at 100% health up to 30 at 0% health
        int zombieNum = Mathf.RoundToInt(upToValue) + 10;

        for (int i = 0; i < zombieNum; i++)
        {
            GameObject newZomb = Instantiate(zombiePrefab, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
            // Each zombie keeps a reference back to this boss.
            newZomb.GetComponent<EnemyZombie>().scareCrowBoss = this;
            zombieCount += 1;
            yield return new WaitForSeconds(0.02f);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {

        // can't be hurt while rolling
        if(isRolling)
        {
            return;
        }


        // Refuses the hit while another is still being processed, or once this cycle's damage cap
        // is spent.
        if (isDamagedThisFrame || maxDamageThisCycle <= 0)
            return;

        isDamagedThisFrame = true;

        if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
        {
            // Damage is the x component of ReturnDamage; relic 4 adds a percentage and damage IDs
            // 21 or 23 double it, e.g. 10 with relic 4 at 20 becomes 12, then 24.
            float damage = other.GetComponent<PlayerDamage>().ReturnDamage(transform.position).x;
            if(GameManager.instance.runSettings.currentRelics.Contains(4))
            {
                damage *= 1 + GameManager.instance.GetRelicValue(4) * 0.01f;
            }

            if(GameManager.instance.CheckDamageID(other.GetComponent<PlayerDamage>().damageID, 21) || GameManager.instance.CheckDamageID(other.GetComponent<PlayerDamage>().damageID, 23))
            {
                damage *= 2;
            }

            maxDamageThisCycle -= damage;
            health -= damage;

            // Subtracting the negative remainder refunds the overshoot, so a cycle deals at most
            // its cap: with 5 left, an 8-damage hit lowers health by 8 and then raises it by 3.
            if(maxDamageThisCycle < 0)
            {
                health -= maxDamageThisCycle;
                if (GameManager.instance.runSettings.currentRelics.Contains(227))
                {
                    GameManager.instance.procketRelics.RelicProcked(227, 2);
                }
            }

            // Relic 257 triggers phase two once, when health first drops below half.
            if (GameManager.instance.runSettings.currentRelics.Contains(257) && health / maxHealth < 0.5f && currentPhase == 0)
            {
                currentPhase = 1;
                Instantiate(phaseChangeExplosion, transform.position + Vector3.up * 0.75f, Quaternion.identity);
                materialBase = materialPhaseTwo;
                sprite.material = materialPhaseTwo;

                var col = particleSystem1.colorOverLifetime;
                col.color = torchGradientPhaseTwo;
                col = particleSystem2.colorOverLifetime;
                col.color = torchGradientPhaseTwo;
            }


            // StopAllCoroutines halts the rolling, spawning and attack loops before Death starts;
            // FlashInum is started after it and still plays the hit flash.
            if (health <= 0)
            {
                health = 0;
                StopAllCoroutines();
                StartCoroutine("Death");
            }
            // Restarting cancels a flash in progress, so the white material and the flag reset
            // begin again from this hit.
            StopCoroutine("FlashInum");
            StartCoroutine("FlashInum");
        } else
        {
            // Colliders that are not player projectiles clear the flag at once so they don't block
            // the next real hit.
            isDamagedThisFrame = false;
        }
    }

    IEnumerator FlashInum()
    {
        sprite.material = materialSolidWhite;

        // isDamagedThisFrame stays set for one physics step.
        yield return new WaitForFixedUpdate();
        isDamagedThisFrame = false;
        audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        switch (UnityEngine.Random.Range(0, 2))
        {
            case 0:
                audioSource.PlayOneShot(hitSound1);
                break;
            case 1:
                audioSource.PlayOneShot(hitSound2);
                break;
        }

        yield return new WaitForSeconds(.1f);
        sprite.material = materialBase;
    }

    /// <summary>
    /// Turns off the torches and damage collider and reports to GM_Boss. Grants achievements and
    /// plays 15 explosions 0.2 s apart, turning white after the 13th. Then drops loot and destroys
    /// the boss.
    /// </summary>
    IEnumerator Death()
    {
        var col = particleSystem1.emission;
        col.enabled = false;
        col = particleSystem2.emission;
        col.enabled = false;
        damageCollider.enabled = false;

        sprite.material = materialBase;

        FindObjectOfType<GM_Boss>().BossDefeated();

        if (GameManager.instance.isDemoBuild)
        {
            if(GameManager.instance.isSteamBuild)
            {
                GameManager.instance.steamIntegration.UnlockAchievement("ACH_CompleteDemo");
            } else
            {
                Debug.Log("Steam not connected");
            }
        }

        if(GameManager.instance.isSteamBuild && !GameManager.instance.runSettings.anyPositiveModifierEnabled)
        {
            GameManager.instance.steamIntegration.UnlockAchievement("ACH_DefeatBoss1");
        }

        for (int i = 0; i < 15; i++)
        {
            Vector3 randomOffset = new Vector3(UnityEngine.Random.Range(-1, 1f), UnityEngine.Random.Range(-1, 1f), 0);
            Instantiate(explosionPrefab, transform.position + randomOffset + new Vector3(0, 1.2f, 0), Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360)));


            yield return new WaitForSeconds(0.2f);
            if (i == 12)
            {
                sprite.material = materialSolidWhite;
            }
        }

        // Children are hidden by their index in the hierarchy, so reordering them changes which
        // sprites disappear.
        transform.GetChild(2).GetComponent<SpriteRenderer>().enabled = false;
        transform.GetChild(3).GetComponent<SpriteRenderer>().enabled = false;
        yield return new WaitForSeconds(1f);




        // Relic 45 multiplies the 21 coins by its rounded value, e.g. 2.4 gives 21 * 2 = 42.
        int coinAmount = 21;
        if(GameManager.instance.runSettings.currentRelics.Contains(45))
        {
            coinAmount *= Mathf.RoundToInt(GameManager.instance.GetRelicValue(45));
            GameManager.instance.procketRelics.RelicProcked(45, 2f);
        }
        // Spawn gold
        GameManager.instance.playerLevelManager.SpawnExperience(transform.position, true);
        GameManager.instance.GetComponent<Currency>().SpawnRandomSHAIT(coinAmount, 7);



        // While unlockedGems[0] is negative a gem spawns at the origin; otherwise the room is
        // marked cleared directly through Stairs.
        if (GameManager.instance.saveLoad.unlockedGems[0] < 0)
        {
            Instantiate(gemPrefab, new Vector3(0, 0f, -.14f), Quaternion.identity);
        } else
        {
            FindObjectOfType<Stairs>().RoomCleared();
        }

        

        GameManager.instance.powerUpManager.DropHealth(new Vector3(-1.5f, 0f, -.14f));
        GameManager.instance.powerUpManager.DropHealth(new Vector3(1.5f, 0f, -.14f));
        cameraController.target = player.gameObject;
        GameManager.instance.statCounter.StatChange(10);

        // Activate relic after defeating Ji Wu
        if (GameManager.instance.runSettings.playerMaxHP == GameManager.instance.runSettings.playerHealthHolder && GameManager.instance.saveLoad.unlockedRelics[55] != 1)
        {
            GameManager.instance.newStuff.Add(55);
        }

        // No-damage rewards: stat 37, 38 or 39 for outfit 0, 1 or 2; other outfits record no stat.
        if(!GameManager.instance.wasHitThisRoom)
        {
            if(GameManager.instance.runSettings.selectedOutfitNum == 0)
            {
                GameManager.instance.statCounter.StatChange(37, 1);
            } else if (GameManager.instance.runSettings.selectedOutfitNum == 1)
            {
                GameManager.instance.statCounter.StatChange(38, 1);
            } else if (GameManager.instance.runSettings.selectedOutfitNum == 2)
            {
                GameManager.instance.statCounter.StatChange(39, 1);
            }

            if(GameManager.instance.isSteamBuild && !GameManager.instance.runSettings.anyPositiveModifierEnabled)
            {
                GameManager.instance.steamIntegration.UnlockAchievement("ACH_DefeatBoss1NoDamage");
            }
        }


        
        Destroy(gameObject);

    }

}
