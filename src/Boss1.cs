/*
 * Runs a scripted boss fight. Start caches components, scales the boss's own health pool from
 * EnemyHealth.maxHP by relic values, and freezes pathing. StartBoss plays an intro and then
 * Attack1. Each attack ends by chaining either straight into Attack2 or into StartNextAttack,
 * which waits and then picks a random attack, so exactly one attack chain runs at a time.
 * Coroutines are started by string name so that Death can stop the chain by the same names once
 * player projectiles, counted in OnTriggerEnter2D, bring health to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Boss1 : MonoBehaviour {

    //references:
    private Pathfinding.AIPath aiPath;
    public Pathfinding.AIDestinationSetter destinationSetter;
    private Vector3 movDirection;
    public ParticleSystem particleSystem1;
    public ParticleSystem particleSystem2;
    public GameObject zombiePrefab;
    public GameObject damageCollider;
    public GameObject groundDamageCollider;
    public Material materialSolidWhite;
    private Material materialBase;
    private SpriteRenderer sprite;
    public int zombieNum = 1;
    /// <summary>
    /// Fixed after Start and used as the divisor in every health ratio below, so it must stay
    /// positive.
    /// </summary>
    private float maxHealth;
    /// <summary>
    /// Starts at maxHealth and is lowered per hit; it can fall below zero.
    /// </summary>
    public float health;
    public GameObject bossText;
    private bool isAlive = true;

    private Animator myAnim;
    private Rigidbody2D body2D;
    private ObjectPooler objectPooler;

    public GameObject gemPrefab;
    public GameObject explosionPrefab;

    private AudioSource audioSource;
    public AudioClip deathAudio;
    public AudioClip hitSound1;
    public AudioClip hitSound2;
    public AudioClip hitSound3;
    public AudioClip explosionSound;
    private Transform playerGround;

    void Start() {
        aiPath = GetComponent<Pathfinding.AIPath>();
        myAnim = GetComponent<Animator>();
        body2D = GetComponent<Rigidbody2D>();
        objectPooler = GetComponent<ObjectPooler>();
        playerGround = GameObject.Find("PlayerGround").transform;
        sprite = GetComponent<SpriteRenderer>();
        audioSource = GetComponent<AudioSource>();
        materialBase = sprite.material;
        destinationSetter.target = playerGround;
        maxHealth = GetComponent<EnemyHealth>().maxHP;
        // The two relic scalings multiply, so their order does not matter: maxHP 1000 with relic
        // 217 at 20 gives 1200, then relic 248 at 10 gives 1080.
        if (GameManager.instance.runSettings.currentRelics.Contains(217)) {
            maxHealth *= 1f + (GameManager.instance.GetRelicValue(217) * .01f);
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(248)) {
            maxHealth *= 1f - (GameManager.instance.GetRelicValue(248) * .01f);
        }
        health = maxHealth;
        // Movement stays off until Attack1 enables it for its approach.
        aiPath.canMove = false;
        GameManager.instance.GetComponent<MusicManager>().StopMusic(1f);
    }

    public void StartBoss() {
        StartCoroutine("StartInum");
    }

    /// <summary>
    /// The intro takes about 12.6 s in total (1.5 + 1 + 0.4 + 3.2 + 1.5 + 5) before the first
    /// attack. Combat damage through EnemyHealth is switched on only after the camera returns to
    /// the player.
    /// </summary>
    private IEnumerator StartInum() {
        Debug.Log("StartInum Started BOSS");
        yield return new WaitForSeconds(1.5f);
        CameraController camera = FindObjectOfType<CameraController>();
        camera.target = this.gameObject;
        yield return new WaitForSeconds(1f);
        myAnim.SetInteger("ActionNum", -1);
        bossText.SetActive(true);
        yield return new WaitForSeconds(.4f);
        // EmissionModule is a struct view onto the live particle system, so toggling enabled on
        // these locals changes the systems themselves. Throughout the file, system 2 marks a
        // wind-up and system 1 marks the idle state.
        ParticleSystem.EmissionModule emmision = particleSystem1.emission;
        ParticleSystem.EmissionModule emmision2 = particleSystem2.emission;
        emmision.enabled = false;
        emmision2.enabled = true;
        camera.ScreenShake(2.2f, 0.2f);
        yield return new WaitForSeconds(3.2f);
        emmision2.enabled = false;
        emmision.enabled = true;
        myAnim.SetInteger("ActionNum", 0);
        yield return new WaitForSeconds(1.5f);
        camera.target = FindObjectOfType<PlayerMovement>().gameObject;
        GetComponent<EnemyHealth>().isAlive = true;
        yield return new WaitForSeconds(5f);
        StartCoroutine("Attack1");
    }

    void RandomAttackMove() {
        // Random.Range(0f, 1f) gives about 40% Attack1 (a from .6 to 1), 30% Attack2 and 30%
        // Attack3.
        float a = Random.Range(0f, 1f);
        if (a >= .6f) {
            StartCoroutine("Attack1");
        } else if (a >= .3f) {
            StartCoroutine("Attack2");
        } else {
            StartCoroutine("Attack3");
        }
    }

    IEnumerator StartNextAttack() {
        // The pause shrinks with remaining health: a roll of 5 s at half health waits 2.5 s.
        float t = Random.Range(4f, 6f);
        t *= health / maxHealth;
        yield return new WaitForSeconds(t);
        RandomAttackMove();
    }

    IEnumerator Attack1() {
        ParticleSystem.EmissionModule emmision = particleSystem1.emission;
        ParticleSystem.EmissionModule emmision2 = particleSystem2.emission;
        emmision.enabled = false;
        emmision2.enabled = true;
        yield return new WaitForSeconds(1.4f);
        emmision2.enabled = false;
        emmision.enabled = true;
        aiPath.canMove = true;
        myAnim.SetInteger("ActionNum", 1);
        // Polls once per frame until AIPath reaches playerGround, the target set in Start. If the
        // target is never reached, the chain stalls here.
        while (aiPath.TargetReached == false) {
            yield return new WaitForEndOfFrame();
        }
        myAnim.SetInteger("ActionNum", 2);
        aiPath.canMove = false;
        float delay = .14f;
        // The direction is taken once, so all three dashes follow the same line even if the player
        // moves. Each dash runs at 13 units/s for 0.14 s (about 1.82 units) and is followed by a
        // 0.14 s stop.
        movDirection = (playerGround.position - transform.position).normalized;
        for (int i = 0; i < 3; i++) {
            UpdateFlashPosition();
            body2D.velocity = movDirection * 13;
            yield return new WaitForSeconds(delay);
            body2D.velocity = Vector3.zero;
            yield return new WaitForSeconds(delay);
        }
        yield return new WaitForSeconds(.3f);
        myAnim.SetInteger("ActionNum", 0);
        // At or below half health, Attack1 goes directly into Attack2 with no pause.
        if (health <= (maxHealth / 2)) {
            StartCoroutine("Attack2");
        } else {
            StartCoroutine("StartNextAttack");
        }
    }

    IEnumerator Attack2() {
        ParticleSystem.EmissionModule emmision = particleSystem1.emission;
        ParticleSystem.EmissionModule emmision2 = particleSystem2.emission;
        emmision.enabled = false;
        emmision2.enabled = true;
        yield return new WaitForSeconds(1.3f);
        myAnim.SetInteger("ActionNum", 3);
        yield return new WaitForSeconds(.8f);
        int maxProjectiles = 24;
        int maxCicles = 1;
        // The quarter check comes first, so at 25% health or less there are 3 rings, at 50% or
        // less there are 2, and otherwise 1.
        if (maxHealth / 4 >= health) {
            maxCicles = 3;
        } else if (maxHealth / 2 >= health) {
            maxCicles = 2;
        }
        float plusAngle = 0f;
        for (int i = 0; i < maxCicles; i++) {
            groundDamageCollider.SetActive(true);
            for (int a = 0; a < maxProjectiles; a++) {
                // This uses integer division: 360 / 24 = 15, so the angles run from 15 to 360 in
                // 15-degree steps.
                float rotationAngle = (360 / maxProjectiles) * (a + 1);
                GameObject proj = objectPooler.GetPooledObject();
                proj.SetActive(true);
                proj.transform.position = transform.position;
                proj.transform.rotation = Quaternion.Euler(0f, 0f, rotationAngle + plusAngle);
                // The push has magnitude 0.02 along the projectile's rotated up vector.
                proj.GetComponent<Rigidbody2D>().AddForce(((proj.transform.rotation * Vector3.up / 50f)));
            }
            // 360 / 48 truncates to 7, so the second ring is offset 7 degrees and the third 14.
            plusAngle += 360 / (maxProjectiles * 2);
            // PlayOneShot uses the source's current volume and pitch, which is why they are set
            // before each call.
            audioSource.volume = .5f;
            audioSource.pitch = Random.Range(.9f, 1.1f);
            audioSource.PlayOneShot(explosionSound);
            yield return new WaitForSeconds(.1f);
            // The ground damage collider is live for only 0.1 s per ring.
            groundDamageCollider.SetActive(false);
            yield return new WaitForSeconds(.3f);
            
        }
        yield return new WaitForSeconds(.1f);
        emmision2.enabled = false;
        emmision.enabled = true;
        myAnim.SetInteger("ActionNum", 0);
        StartCoroutine("StartNextAttack");
    }

    IEnumerator Attack3() {
        ParticleSystem.EmissionModule emmision = particleSystem1.emission;
        ParticleSystem.EmissionModule emmision2 = particleSystem2.emission;
        emmision.enabled = false;
        emmision2.enabled = true;
        yield return new WaitForSeconds(.5f);
        myAnim.SetInteger("ActionNum", 3);
        yield return new WaitForSeconds(.8f);
        // Started as its own coroutine, so zombies keep spawning while Attack3 finishes. Death's
        // stop list does not include it.
        StartCoroutine("SpawnZombiesInum");
        yield return new WaitForSeconds(.8f);
        myAnim.SetInteger("ActionNum", 0);
        emmision2.enabled = false;
        emmision.enabled = true;
        if (health <= (maxHealth / 2)) {
            StartCoroutine("Attack2");
        } else {
            StartCoroutine("StartNextAttack");
        }
    }

    IEnumerator SpawnZombiesInum() {
        zombieNum = 1;
        // Spawns one zombie per tenth of health lost, rounded. For example, maxHealth 1000 and
        // health 620 gives 380 / 100 = 3.8, which rounds to 4. The clamp keeps the count between 1
        // and 10.
        zombieNum = Mathf.RoundToInt((maxHealth - health) / (maxHealth / 10));
        zombieNum = Mathf.Clamp(zombieNum, 1, 10);
        for (int i = 0; i < zombieNum; i++) {
            Instantiate(zombiePrefab, GetSpawnLocation(), Quaternion.identity);
            yield return new WaitForSeconds(.1f);
        }
    }

    Vector3 GetSpawnLocation() {
        // The integer overload excludes the max, so each offset is from -3 to 3 units.
        int randX = Random.Range(-3, 4);
        int randY = Random.Range(-3, 4);
        var n1 = AstarPath.active.GetNearest(transform.position + new Vector3(randX, randY, 0));
        // Re-rolls until the sampled node is walkable or is the same node nearest the boss itself.
        while (n1.node.Walkable == false && n1.node != AstarPath.active.GetNearest(transform.position).node) {
            randX = Random.Range(-3, 4);
            randY = Random.Range(-3, 4);
            n1 = AstarPath.active.GetNearest(transform.position + new Vector3(randX, randY, 0));
        }
        return (Vector3)n1.node.position;
    }

    private void UpdateFlashPosition() {
        // An x of exactly zero falls to the mirrored scale.
        if (movDirection.x > 0) {
            transform.localScale = new Vector3(1f, 1f, 1f);
        }
        else {
            transform.localScale = new Vector3(-1f, 1f, 1f);
        }
        // Uses Mathf.Abs(x) because the parent's negative x scale already mirrors the collider to
        // the left side. For example, direction (1, 0) places it at (1.25, 1.25), and (0, 1)
        // places it at (0, 2.25).
        damageCollider.transform.localPosition = new Vector3(Mathf.Abs(movDirection.x) * 1.25f, movDirection.y + 1.25f, 0f);
        // For a direction in the XY plane, the look rotation's pitch (eulerAngles.x) encodes the
        // vertical tilt. Up-right (0.707, 0.707) gives 315, and negating that yields a z angle
        // equal to 45 degrees.
        var lookRotation = Quaternion.LookRotation(movDirection);
        if (movDirection.x > 0 || Mathf.Abs(movDirection.y) == 1) {
            if (transform.localScale.x != -1) {
                damageCollider.transform.eulerAngles = new Vector3(0, 0, -lookRotation.eulerAngles.x);
                return;
            }
        }
        // When the parent is mirrored, the unnegated pitch is used instead.
        damageCollider.transform.eulerAngles = new Vector3(0, 0, lookRotation.eulerAngles.x);
    }

    private void OnTriggerEnter2D(Collider2D other) {
        if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged")) {
            // The x component of the returned vector is taken as the damage amount.
            health -= other.GetComponent<PlayerDamage>().ReturnDamage(transform.position).x;
            // The first hit that leaves health at zero or below starts the Death coroutine; later
            // hits see isAlive already cleared and do not start it again.
            if (health <= 0 && isAlive) {
                isAlive = false;
                StartCoroutine("Death");
            }
            // Restarting the flash stops an earlier flash from restoring the base material halfway
            // through a newer one.
            StopCoroutine("FlashInum");
            StartCoroutine("FlashInum");
        }
    }

    /// <summary>
    /// Stops the attack chain by the same string names used to start it, so no further attack
    /// begins.
    /// </summary>
    IEnumerator Death() {
        StopCoroutine("Attack1");
        StopCoroutine("Attack2");
        StopCoroutine("Attack3");
        StopCoroutine("StartNextAttack");
        ParticleSystem.EmissionModule emmision2 = particleSystem2.emission;
        ParticleSystem.EmissionModule emmision = particleSystem1.emission;
        emmision2.enabled = false;
        emmision.enabled = true;
        Destroy(transform.Find("Eye1").gameObject);
        Destroy(transform.Find("Eye2").gameObject);
        // Disabling the collider ends hit processing, so no new flashes start.
        GetComponent<Collider2D>().enabled = false;
        // Restores the base material in case a hit flash left the sprite white.
        sprite.material = materialBase;
        aiPath.canMove = false;
        aiPath.canSearch = false;
        foreach (EnemyZombie zombie in FindObjectsOfType<EnemyZombie>()) {
            zombie.DeathCall();
        }
        FindObjectOfType<GM_Boss>().BossDefeated();
        // The animator is paused during the explosions and re-enabled afterwards to play ActionNum
        // 4.
        myAnim.enabled = false;
        audioSource.volume = .3f;
        audioSource.PlayOneShot(deathAudio);
        // Fires 15 explosions 0.2 s apart (3 s in total), each within 1 unit of the boss.
        for (int i = 0; i < 15; i++) {
            Vector3 randPos = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0);
            Instantiate(explosionPrefab, transform.position + randPos, Quaternion.Euler(0, 0, Random.Range(0, 360)));
            yield return new WaitForSeconds(.2f);
        }
        emmision.enabled = false;
        emmision2.enabled = false;
        myAnim.enabled = true;
        myAnim.SetInteger("ActionNum", 4);
        yield return new WaitForSeconds(1f);
        GameManager.instance.GetComponent<Currency>().SpawnRandomSHAIT(100, 20);
        // The gem appears at the world origin, not at the boss's position.
        Instantiate(gemPrefab, new Vector3(0, 0, -.14f), Quaternion.identity);
    }

    IEnumerator FlashInum() {
        sprite.material = materialSolidWhite;
        audioSource.volume = .6f;
        audioSource.pitch = Random.Range(.9f, 1.1f);
        // The integer range excludes 3, so one of the three hit clips is chosen at random.
        switch (Random.Range(0, 3)) {
            case 0:
                audioSource.PlayOneShot(hitSound1);
                break;
            case 1:
                audioSource.PlayOneShot(hitSound2);
                break;
            case 2:
                audioSource.PlayOneShot(hitSound3);
                break;
        }
        yield return new WaitForSeconds(0.1f);
        sprite.material = materialBase;

    }
}
