/*
 * Runs a two-attack boss fight, with coroutines doing the timing. StartBoss plays an intro and
 * then Attack1, which raises rows of ice pillars and fires cannons and a tracking laser. When
 * CrystalDestroyed sees the pillars cleared, it starts Attack2: a chain of wall-to-wall slides
 * that drop sword strikes and end in a timed vulnerability window, after which Attack1 runs again.
 * Health, the per-window damage budget, the phase and the pillar counters are shared fields that
 * these coroutines, the trigger handler and the public pillar callback read and write. Health
 * drops in OnTriggerEnter2D, and at zero every coroutine stops and Death hands out rewards and
 * destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss3 : MonoBehaviour
{
    public Animator myAnim;

    /// <summary>
    /// Found by name in Start; the ground marker, the laser and the sword line all aim at this
    /// transform.
    /// </summary>
    private Transform playerGround;

    public BoxCollider2D damageCollider;

    public Material materialSolidWhite;
    public Material materialPhaseTwo;
    /// <summary>
    /// Restored after each hit flash; Start and the phase change point it at materialPhaseTwo so
    /// flashes return to the phase-two look.
    /// </summary>
    private Material materialBase;
    public SpriteRenderer sprite;

    /// <summary>
    /// Read from EnemyHealth and scaled by relics in Start; GetHealthLostFraction divides by it, so
    /// it must be set before any attack runs.
    /// </summary>
    float maxHealth;
    public float health;

    public Animator progressBarAnim;

    public GameObject bossText;

    public GameObject newCamTarget;
    CameraController cameraController;

    /// <summary>
    /// Loop condition for LaserSight; CrystalDestroyed clears it to end the loop.
    /// </summary>
    bool laserSightActive = false;

    [Header("Laser Sight")]
    public SpriteRenderer groundTarget;
    public GameObject redLaser;
    /// <summary>
    /// groundTargetFollow makes Update chase the player at a speed that grows with distance, while
    /// laserFollow moves at a fixed 4 units per second; LaserSight turns on one at a time.
    /// </summary>
    bool groundTargetFollow = false;
    bool laserFollow = false;
    /// <summary>
    /// Kept so MoveTo can stop the previous marker blink before starting a new one.
    /// </summary>
    Coroutine movementIndicatorCoroutine;

    bool hasStarted = false;

    [Header("Attack 1")]
    public GameObject icePillar;
    public GameObject redPillar;
    /// <summary>
    /// Counts of pillars still standing in this Attack1 cycle, all and red only; CrystalDestroyed
    /// decrements them.
    /// </summary>
    int spawnedIceCrystals = 0;
    int spawnedRedIceCrystals = 0;
    /// <summary>
    /// Red pillars spawned this cycle; entries are never removed, so Count is the number spawned,
    /// which CrystalDestroyed uses to tell whether the cycle had any.
    /// </summary>
    List<GameObject> redPillarObjects;
    public GameObject spawnBlockObject;
    public GameObject swordStrike;
    public LayerMask wallLayer;
    public Transform[] cannonShootPoints;
    public GameObject[] cannonProjectiles;
    public GameObject groundColliderWhenAtWall;
    public SortingLayerControll[] sortingLayersForCannons;
    public SpriteRenderer[] spriteRenderersForCannons;
    /// <summary>
    /// 0 or 1, the index into cannonProjectiles; it also scales cannon animation speed and shot
    /// spread, and Attack1 flips it before each volley.
    /// </summary>
    int currentProjectile = 0;


    [Header("Attack 2")]
    bool isMoving = false;
    public Rigidbody2D body2D;
    public GameObject groundTargetBig;
    public GameObject damageColliderWhileMoving;
    /// <summary>
    /// Hit gate: a counted hit sets it and FlashInum clears it one physics step later;
    /// TriggerVulnerabilityInum clears it when a window opens and sets it when the window closes.
    /// </summary>
    bool isDamagedThisFrame = false;

    [Header("Death")]
    public GameObject explosionPrefab;
    public GameObject gemPrefab;

    [Header("Sound")]
    public AudioSource audioSource;
    public AudioSource audioSource2;
    public AudioClip hitSound1;
    public AudioClip hitSound2;
    public AudioClip hitSound3;
    public AudioClip cannonShootSound;
    public GameObject laserSound;
    public AudioClip laserWindUpSound;
    public GameObject stoneDragSound;

    [Header("Phase Two")]
    public GameObject phaseChangeExplosion;
    /// <summary>
    /// 0 or 1; phase 1 makes every Attack1 pillar red and switches on the fireball traps.
    /// </summary>
    int currentPhase = 0;
    public FireballTrap[] trapsTop;
    public FireballTrap[] trapsLeft;
    public FireballTrap[] trapsRight;

    /// <summary>
    /// Damage budget for the current vulnerability window; hits are ignored once it is not
    /// positive, and the overflow of the hit that crosses zero goes back to health.
    /// </summary>
    float maxDamageThisCycle = 10000f;

    private void Update()
    {
        if (groundTargetFollow)
        {
            // Speed equals the remaining distance, floored at 2, so the marker closes fast from
            // afar and slows near the player; 6 units away moves 6 units per second, 0.5 away
            // still moves 2.
            float chaseSpeed = Vector3.Distance(playerGround.transform.position, groundTarget.transform.position);
            chaseSpeed = Mathf.Max(chaseSpeed, 2f);
            groundTarget.transform.position = Vector3.MoveTowards(groundTarget.transform.position, playerGround.transform.position, chaseSpeed * Time.deltaTime);
        }

        if (laserFollow)
        {
            // Fixed 4 units per second with no stopping distance, so up close the laser marker can
            // step past the player and turn back.
            Vector3 direction = (playerGround.transform.position - groundTarget.transform.position).normalized;
            groundTarget.transform.position = (groundTarget.transform.position + direction * Time.deltaTime * 4f);
        }
    }

    void Start()
    {
        Debug.Log("Boss 3 start");
        playerGround = GameObject.Find("PlayerGround").transform;
        materialBase = sprite.material;
        maxHealth = GetComponent<EnemyHealth>().maxHP;
        if (GameManager.instance.runSettings.currentRelics.Contains(217))
        {
            // Example: relic 217 with value 20 multiplies max health by 1.2 and relic 248 with
            // value 10 by 0.9; when both are held, both apply.
            maxHealth *= 1f + GameManager.instance.GetRelicValue(217) * 0.01f;
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(248))
        {
            maxHealth *= 1f - GameManager.instance.GetRelicValue(248) * 0.01f;
        }
        health = maxHealth;
        cameraController = FindObjectOfType<CameraController>();
        // The integer overload of Random.Range excludes the upper bound, so this is 0 or 1.
        currentProjectile = Random.Range(0, 2);

        // Relic 247 starts the fight already in phase two.
        if (GameManager.instance.runSettings.currentRelics.Contains(247) && currentPhase == 0)
        {
            currentPhase = 1;
            materialBase = materialPhaseTwo;
            sprite.material = materialPhaseTwo;
        }
    }

    public void StartBoss()
    {
        // The guard plus stop-then-start by name keep repeated calls from running two intros;
        // StartInum checks the flag again.
        if (hasStarted)
        {
            return;
        }
        StopCoroutine("StartInum");
        StartCoroutine("StartInum");
    }

    IEnumerator StartInum()
    {
        if (hasStarted)
        {
            yield break;
        }
        // Set before the first wait so calls made during the intro are ignored.
        hasStarted = true;
        yield return new WaitForSeconds(0.5f);
        // The camera frames the boss for the intro, then moves to newCamTarget; about 9.1 s pass
        // before Attack1 starts.
        var camera = FindObjectOfType<CameraController>();
        camera.target = gameObject;
        GameManager.instance.musicManager.ChangeClip("BossMusic", 1f);

        yield return new WaitForSeconds(2f);
        myAnim.SetInteger("ActionNum", -3);
        yield return new WaitForSeconds(0.5f);
        myAnim.SetInteger("ActionNum", 0);
        yield return new WaitForSeconds(3f+0.1f);
        camera.target = newCamTarget;
        yield return new WaitForSeconds(3f);
        

        StartCoroutine("Attack1");
    }

    //Attack 1
    IEnumerator LaserSight()
    {
        laserSightActive = true;

        while (laserSightActive)
        {
            // Each round restarts the marker just below the boss and lets Update chase the player
            // with it.
            groundTarget.transform.position = transform.position + (Vector3.down * 1.5f);
            groundTarget.enabled = true;
            groundTargetFollow = true;

            // Lock-on waits until the marker is within 0.3 units and the player is not dodging, so
            // a dodge delays it; the wait also ends if the attack is cancelled.
            while ((Vector2.Distance(groundTarget.transform.position, playerGround.transform.position) > 0.3f || GameManager.instance.playerAttack.isDodging) && laserSightActive)
            {
                yield return null;
            }
            groundTargetFollow = false;
            myAnim.SetInteger("ActionNum", 2);
            groundTarget.enabled = false;

            // The marker blinks for about 0.68 s as a warning, and the laser appears 0.83 s before
            // its sound starts.
            yield return new WaitForSeconds(0.17f);
            groundTarget.enabled = true;
            yield return new WaitForSeconds(0.17f);
            groundTarget.enabled = false;
            yield return new WaitForSeconds(0.17f);
            groundTarget.enabled = true;
            audioSource.pitch = 0.8f;
            audioSource.volume = 0.4f;
            audioSource.PlayOneShot(laserWindUpSound);
            yield return new WaitForSeconds(0.17f);
            groundTarget.enabled = false;

            redLaser.SetActive(true);
            yield return new WaitForSeconds(0.83f);
            laserSound.SetActive(true);

            // The laser tracks for up to 4 seconds and stops early once the player is flagged as
            // damaged.
            float timer = 4f;
            laserFollow = true;
            while (!GameManager.instance.playerHealth.isDamaged && timer > 0)
            {
                timer -= Time.deltaTime;
                yield return null;
            }
            laserFollow = false;
            yield return new WaitForSeconds(0.5f);
            myAnim.SetInteger("ActionNum", 0);
            redLaser.SetActive(false);
            laserSound.SetActive(false);
            yield return new WaitForSeconds(1f);
        }
        // Reached only when laserSightActive goes false while this coroutine still runs;
        // CrystalDestroyed also stops it by name and hides the same objects.
        groundTarget.enabled = false;
        redLaser.SetActive(false);
        laserSound.SetActive(false);
    }

    IEnumerator Attack1()
    {
        // Sets up the wall-cannon layout: block object on and the pathfinding graph rescanned,
        // extra ground collider on, and fixed cannon sorting orders with their
        // SortingLayerControll components off until CrystalDestroyed turns them back on.
        spawnBlockObject.SetActive(true);
        AstarPath.active.Scan();
        groundColliderWhenAtWall.SetActive(true);
        sortingLayersForCannons[0].enabled = false;
        sortingLayersForCannons[1].enabled = false;
        spriteRenderersForCannons[0].sortingOrder = -651;
        spriteRenderersForCannons[1].sortingOrder = -650;


        spawnedIceCrystals = 0;
        spawnedRedIceCrystals = 0;
        redPillarObjects = new List<GameObject>();

        // Counts grow with lost health. At full health they are 3, 1 and 1; at half health
        // 3+RoundToInt(2.5)=5 (rounds to even), 1+2=3 and 1+RoundToInt(1)=2.
        int maxPilarsCount = 3 + Mathf.RoundToInt(GetHealthLostFraction() * 5f);
        int minPilarsCount = 1 + Mathf.RoundToInt(GetHealthLostFraction() * 4f);
        int maxSpawnedRedPilars = 1 + Mathf.RoundToInt(GetHealthLostFraction() * 2);

        // Eight rows at y = 2 down to y = -5, placed 0.1 s apart.
        for (int i = 0; i < 8; i++)
        {
            Vector3 spawnPosition = GameManager.instance.GetRandomWalkableSMALL();
            spawnPosition = new Vector3(spawnPosition.x, -i + 2, spawnPosition.z);
            // The block is lifted and the graph rescanned so the walkability checks below see the
            // floor under it; it is restored after the row.
            spawnBlockObject.SetActive(false);
            AstarPath.active.Scan();

            // The integer Random.Range excludes max, so a row gets min to max-1 candidates: 1 or 2
            // at full health, 3 or 4 at half.
            int pilarCountHolder = Random.Range(minPilarsCount, maxPilarsCount);
            List<int> redPillarSpawnedNums = new List<int>();
            // Red indices may repeat, so a row can hold fewer red pillars than
            // maxSpawnedRedPilars.
            for (int j = 0; j < maxSpawnedRedPilars; j++)
            {
                redPillarSpawnedNums.Add(Random.Range(0, pilarCountHolder));
            }

            for (int j = 0; j < pilarCountHolder; j++)
            {
                // The row starts pilarCountHolder/2 (integer division) right of the random point
                // and runs rightward one unit apart, e.g. 4 pillars at x+2 to x+5; unwalkable
                // cells are skipped and not counted.
                Vector3 spawnPosition2 = spawnPosition + Vector3.right * ((pilarCountHolder / 2) + j);
                if (GameManager.instance.IsItWalkableNoScan(spawnPosition2))
                {
                    if (redPillarSpawnedNums.Contains(j) || currentPhase == 1)
                    {
                        var obj = Instantiate(redPillar, spawnPosition2, Quaternion.identity);
                        obj.GetComponent<IceCrystal>().boss3 = this;
                        redPillarObjects.Add(obj);
                        spawnedRedIceCrystals++;
                    }
                    else
                    {
                        Instantiate(icePillar, spawnPosition2, Quaternion.identity).GetComponent<IceCrystal>().boss3 = this;
                    }
                    spawnedIceCrystals++;
                }
            }
            spawnBlockObject.SetActive(true);
            AstarPath.active.Scan();
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(0.5f);

        if (currentPhase == 1)
        {
            // trapsRight is read with trapsLeft's index, so it needs at least trapsLeft.Length
            // entries; fire rate runs from 2 at full health to 3 at zero.
            for (int i = 0; i < trapsLeft.Length; i++)
            {
                if (trapsLeft[i].gameObject.activeSelf)
                {
                    trapsLeft[i].fireRate = 2f + GetHealthLostFraction() * 1f;
                    trapsLeft[i].StartShooting();
                }
                if (trapsRight[i].gameObject.activeSelf)
                {
                    trapsRight[i].fireRate = 2f + GetHealthLostFraction() * 1f;
                    trapsRight[i].StartShooting();
                }
            }
        }

        yield return new WaitForSeconds(0.5f);
        // Marks each red pillar so the player knows which ones end the attack.
        for (int i = 0; i < redPillarObjects.Count; i++)
        {
            GameManager.instance.SetTargetIndicator(redPillarObjects[i].transform.position + (Vector3.up * 0.5f), transform);
        }
        // The block stays off for the fight itself, with the graph rescanned to match.
        spawnBlockObject.SetActive(false);
        AstarPath.active.Scan();
        StartCoroutine("LaserSight");

        // Volleys of about 12 s repeat while pillars stand. If no pillar was placed, the loop is
        // skipped; otherwise CrystalDestroyed stops this coroutine by name no later than when the
        // last pillar breaks.
        while (spawnedIceCrystals > 0)
        {
            if(currentProjectile == 0)
            {
                currentProjectile = 1;
            }
            else
            {
                currentProjectile = 0;
            }
            yield return new WaitForSeconds(1f);
            myAnim.SetInteger("ActionNum2", 1);
            yield return new WaitForSeconds(1f);
            // Example: kind 1 at half health gives 2 × 1.0 = 2; kind 0 at full health gives 0.5.
            myAnim.SetFloat("CannonSpeed", (currentProjectile + 1) * (0.5f + GetHealthLostFraction()));
            myAnim.SetInteger("ActionNum2", 2);
            yield return new WaitForSeconds(5f);
            myAnim.SetInteger("ActionNum2", 0);
            yield return new WaitForSeconds(1f);
            myAnim.SetInteger("ActionNum", 1);
            yield return new WaitForFixedUpdate();
            myAnim.SetInteger("ActionNum", 0);
            yield return new WaitForSeconds(4f);
        }
        if (currentPhase == 1)
        {
            for (int i = 0; i < trapsLeft.Length; i++)
            {
                if (trapsLeft[i].gameObject.activeSelf)
                {
                    trapsLeft[i].StopShooting();
                }
                if (trapsRight[i].gameObject.activeSelf)
                {
                    trapsRight[i].StopShooting();
                }
            }
        }
        laserSound.SetActive(false);
        myAnim.SetInteger("ActionNum2", 0);
        myAnim.SetInteger("ActionNum", 0);
        StopCoroutine("SwordsStrike");
    }

    IEnumerator Attack2()
    {
        yield return new WaitForSeconds(1.5f);
        myAnim.SetInteger("ActionNum", 3);
        yield return new WaitForSeconds(2f);

        int numberOfMovements = 5;
        // Always odd: 5 plus twice RoundToInt(lost × 7); at half health RoundToInt(3.5)=4 gives 13
        // moves.
        numberOfMovements += Mathf.RoundToInt(GetHealthLostFraction() * 7) * 2;

        List<float> movementsList = new List<float>();
        for (int i = 0; i < numberOfMovements; i++)
        {
            // Clamp pushes values near zero out to the minimum, so even entries are 6 to 13.5
            // units either way and odd ones 7 to 17; e.g. 2.3 becomes 6 and -15 becomes -13.5.
            if (i % 2 == 0)
            {
                movementsList.Add(Random.Range(-16f, 16f));
                movementsList[i] = Mathf.Clamp(movementsList[i],
                    movementsList[i] <= 0 ? -13.5f : 6f,
                    movementsList[i] <= 0 ? -6 : 13.5f);
            }
            else
            {
                movementsList.Add(Random.Range(-21f, 21f));
                movementsList[i] = Mathf.Clamp(movementsList[i],
                    movementsList[i] <= 0 ? -17f : 7f,
                    movementsList[i] <= 0 ? -7 : 17f);
            }
        }

        // Sword drops follow the slide chain and are stopped before the two return moves.
        StartCoroutine("DriveBySwords");

        if (currentPhase == 1)
        {
            for (int i = 0; i < trapsTop.Length; i++)
            {
                if (trapsTop[i].gameObject.activeSelf)
                {
                    trapsTop[i].fireRate = 1.5f + GetHealthLostFraction() * 0.75f;
                    trapsTop[i].StartShooting();
                }
            }
        }

        // Toggled before each move, so the first move is vertical (using even entries) and moves
        // alternate.
        bool verticalOrNot = false;
        for (int i = 0; i < movementsList.Count; i++)
        {
            isMoving = true;
            verticalOrNot = !verticalOrNot;
            StartCoroutine(MoveTo(verticalOrNot, movementsList[i], false));
            while (isMoving)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(0.2f);
        }
        StopCoroutine("DriveBySwords");
        isMoving = true;
        // Returns to x = 0, since the move is minus the current x, then slides to y = 5.5 as the
        // last move, whose arrival opens the vulnerability window.
        StartCoroutine(MoveTo(false, -transform.position.x, false));
        while (isMoving)
        {
            yield return new WaitForEndOfFrame();
        }
        isMoving = true;
        StartCoroutine(MoveTo(true, -transform.position.y + 3.5f + 2f, true));
        while (isMoving)
        {
            yield return new WaitForEndOfFrame();
        }


        if (currentPhase == 1)
        {
            for (int i = 0; i < trapsTop.Length; i++)
            {
                if (trapsTop[i].gameObject.activeSelf)
                {
                    trapsTop[i].StopShooting();
                }
            }
        }
    }

    private float GetHealthLostFraction()
    {
        // 0 at full health and 1 at zero, e.g. 300 of 400 gives 0.25; every attack scales its
        // difficulty by it.
        float percent = health / maxHealth;
        return 1 - percent;
    }

    void TriggerVulnerability()
    {
        StartCoroutine(TriggerVulnerabilityInum());
    }

    IEnumerator TriggerVulnerabilityInum()
    {
        // The budget is the whole max health, or relic 227's percentage of it, e.g. value 25 on
        // 400 gives 100.
        maxDamageThisCycle = maxHealth;
        if (GameManager.instance.runSettings.currentRelics.Contains(227))
        {
            maxDamageThisCycle = maxHealth * GameManager.instance.GetRelicValue(227) * 0.01f;
        }
        cameraController.ScreenShake(0.2f, 0.6f);
        progressBarAnim.SetInteger("ActionNum", 1);
        isDamagedThisFrame = false;
        float exhaustedDuration = 5f;
        // The window ends when the budget is spent or after 5 seconds, whichever comes first.
        while (maxDamageThisCycle > 0 && exhaustedDuration > 0)
        {
            yield return null;
            exhaustedDuration -= Time.deltaTime;
        }
        progressBarAnim.SetInteger("ActionNum", 2);
        isDamagedThisFrame = true;
        myAnim.SetInteger("ActionNum", 0);
        yield return new WaitForSeconds(3f);
        // After 3 s Attack1 restarts, so the two attacks alternate until death.
        StartCoroutine("Attack1");
    }

    IEnumerator MovementIndicator(Vector3 position)
    {
        groundTargetBig.transform.position = position;

        // Clamps the marker into the arena, y -7.3125 to 6 and x -8.375 to 8.375, with z forced to
        // 0, then blinks it twice over 0.8 s.
        if (groundTargetBig.transform.position.y < -7.3125f)
        {
            groundTargetBig.transform.position = new Vector3(groundTargetBig.transform.position.x, -7.3125f, 0);
        }
        if (groundTargetBig.transform.position.y > 6f)
        {
            groundTargetBig.transform.position = new Vector3(groundTargetBig.transform.position.x, 6f, 0);
        }

        if (groundTargetBig.transform.position.x < -8.375f)
        {
            groundTargetBig.transform.position = new Vector3(-8.375f, groundTargetBig.transform.position.y, 0f);
        }
        if (groundTargetBig.transform.position.x > 8.375f)
        {
            groundTargetBig.transform.position = new Vector3(8.375f, groundTargetBig.transform.position.y, 0f);
        }

        for (int i = 0; i < 2; i++)
        {
            groundTargetBig.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            groundTargetBig.SetActive(false);
            yield return new WaitForSeconds(0.2f);
        }
    }

    IEnumerator MoveTo(bool isItVertical, float moveAmount, bool lastMove)
    {
        isMoving = true;

        float moveAmountHolder = moveAmount;
        float movePosition = 0;
        damageColliderWhileMoving.SetActive(true);
        if (isItVertical)
        {
            if (!lastMove)
            {
                // Except on the last move, a move toward an edge the boss is already near is
                // reversed: going up above y 4, down below -6, or outward past x ±6.5. At y 5, a
                // +8 move becomes -8 with target -3.
                if (moveAmount > 0 && transform.position.y > 4f || moveAmount < 0 && transform.position.y < -6f)
                {
                    moveAmountHolder = -moveAmount;
                }
            }

            movePosition = moveAmountHolder + transform.position.y;
            // Vertical targets are clamped to -8..3.5, or -8..5.5 on the last move; horizontal
            // ones to -8.5..8.5.
            movePosition = Mathf.Clamp(movePosition, -8, 5.5f + (lastMove ? 0f : -2f));
        }
        else
        {
            if (moveAmount > 0 && transform.position.x > 6.5f || moveAmount < 0 && transform.position.x < -6.5f)
            {
                moveAmountHolder = -moveAmount;
            }
            movePosition = moveAmountHolder + transform.position.x;
            movePosition = Mathf.Clamp(movePosition, -8.5f, 8.5f);
        }


        // The marker gets the unclamped destination; MovementIndicator applies its own bounds.
        Vector3 position = transform.position;
        if (isItVertical)
        {
            position += Vector3.up * moveAmountHolder;
            if (moveAmountHolder < 0)
            {
                myAnim.SetInteger("ActionNum", 6);
            }
            else
            {
                myAnim.SetInteger("ActionNum", 7);
            }
        }
        else
        {
            position += Vector3.right * moveAmountHolder;
            if (moveAmountHolder < 0)
            {
                myAnim.SetInteger("ActionNum", 4);
            }
            else
            {
                myAnim.SetInteger("ActionNum", 5);
            }
        }
        // Stopping the old blink first keeps two markers from fighting over groundTargetBig.
        if (movementIndicatorCoroutine != null)
        {
            StopCoroutine(movementIndicatorCoroutine);
        }
        movementIndicatorCoroutine = StartCoroutine(MovementIndicator(position));

        // A 0.2 s warning comes before the boss starts moving.
        yield return new WaitForSeconds(0.2f);
        stoneDragSound.SetActive(true);
        // Velocity eases toward 20 units per second, closing 2 × deltaTime of the gap each frame,
        // until the boss passes the target; then it stops and snaps there. If the clamp put the
        // target behind the boss, the loop ends at once and it snaps back.
        if (isItVertical)
        {
            //Lerps fast towards wall when moving
            if (moveAmountHolder < 0)
            {
                while (transform.position.y > movePosition)
                {
                    body2D.velocity = Vector3.Lerp(body2D.velocity, new Vector3(0, -20f, 0), 2f * Time.deltaTime);
                    yield return null;
                }
                body2D.velocity = Vector3.zero;
                transform.position = new Vector3(transform.position.x, movePosition, transform.position.z);
            }
            else
            {
                while (transform.position.y < movePosition)
                {
                    body2D.velocity = Vector3.Lerp(body2D.velocity, new Vector3(0, 20f, 0), 2f * Time.deltaTime);
                    yield return null;
                }
                body2D.velocity = Vector3.zero;
                transform.position = new Vector3(transform.position.x, movePosition, transform.position.z);
            }
        }
        else
        {
            //Lerps fast towards wall when moving
            if (moveAmountHolder < 0)
            {
                while (transform.position.x > movePosition)
                {
                    body2D.velocity = Vector3.Lerp(body2D.velocity, new Vector3(-20f, 0, 0), 2f * Time.deltaTime);
                    yield return null;
                }
                body2D.velocity = Vector3.zero;
                transform.position = new Vector3(movePosition, transform.position.y, transform.position.z);
            }
            else
            {
                while (transform.position.x < movePosition)
                {
                    body2D.velocity = Vector3.Lerp(body2D.velocity, new Vector3(20f, 0, 0), 2f * Time.deltaTime);
                    yield return null;
                }
                body2D.velocity = Vector3.zero;
                transform.position = new Vector3(movePosition, transform.position.y, transform.position.z);
            }
        }

        // Only Attack2's final move passes lastMove, so only it opens the vulnerability; other
        // moves return to the slide animation Attack2 set.
        if (lastMove)
        {
            damageColliderWhileMoving.SetActive(false);
            myAnim.SetInteger("ActionNum", 8);
            TriggerVulnerability();
        }
        else
        {
            myAnim.SetInteger("ActionNum", 3);
        }
        // Clearing isMoving releases Attack2's wait loop.
        isMoving = false;
        damageColliderWhileMoving.SetActive(false);
        stoneDragSound.SetActive(false);
    }

    IEnumerator DriveByShooting()
    {
        // Every 0.25 s fires four second-kind projectiles from one unit left and right of the boss
        // (the first pair down and up, the second pair left and right) until stopped.
        Vector3 direction = Vector3.right;
        float fireRate = 0.25f;
        while (true)
        {
            for (int i = -1; i < 2; i += 2)
            {
                Instantiate(cannonProjectiles[1], transform.position + direction * i, Quaternion.identity).GetComponent<Rigidbody2D>().velocity = Vector3.up * 5f * i;
            }
            for (int i = -1; i < 2; i += 2)
            {
                Instantiate(cannonProjectiles[1], transform.position + direction * i, Quaternion.identity).GetComponent<Rigidbody2D>().velocity = Vector3.right * 5f * i;
            }
            yield return new WaitForSeconds(fireRate);
        }
    }

    IEnumerator DriveBySwords()
    {
        // fireRate is a distance here: each time the boss gets 3 units from the last mark, a sword
        // strike with a projectile ring drops at that old mark.
        float fireRate = 3f;
        Vector3 prevPositon = transform.position;
        while (true)
        {
            if (Vector3.Distance(prevPositon, transform.position) >= fireRate)
            {
                StartCoroutine(SwordWithProjectiles(prevPositon));
                prevPositon = transform.position;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator SwordWithProjectiles(Vector3 position)
    {
        Instantiate(swordStrike, position, Quaternion.identity);

        yield return new WaitForSeconds(0.4f);

        // 4 + RoundToInt(lost × 10) projectiles after 0.4 s: 4 at full health, 9 at half.
        int numberOfProjectiles = 4 + Mathf.RoundToInt(GetHealthLostFraction() * 10f);

        // Integer division happens before the float conversion, so 7 projectiles sit 51° apart and
        // cover 357°.
        float angle = 360 / numberOfProjectiles;

        for (int i = 0; i < numberOfProjectiles; i++)
        {
            // Rotating right about the down axis lands in the x–z plane; its x and z become the 2D
            // direction.
            Vector3 direction = Quaternion.AngleAxis(angle * i, Vector3.down) * Vector3.right;
            direction = new Vector3(direction.x, direction.z, 0).normalized;
            Instantiate(cannonProjectiles[1], position + direction * 0.25f, Quaternion.identity).GetComponent<Rigidbody2D>().velocity = direction * 6f;
        }
    }

    public void CrystalDestroyed(Vector3 position, bool isRedPillar)
    {
        // Nothing is counted unless a red pillar remains, or the cycle spawned no red ones and
        // plain ones remain. Once the last red one breaks, Attack1 is torn down and Attack2
        // begins, even if plain pillars are still standing. With no red ones, the last pillar
        // does this.
        bool noRedPillars = redPillarObjects.Count == 0;
        if (spawnedRedIceCrystals > 0 || (noRedPillars && spawnedIceCrystals > 0))
        {
            spawnedIceCrystals--;
            // A red pillar also bursts into eight projectiles.
            if (isRedPillar)
            {
                StartCoroutine(RedCrystalProjectiles(position));
                spawnedRedIceCrystals--;
            }
            if (spawnedRedIceCrystals <= 0 && (!noRedPillars || spawnedIceCrystals <= 0))
            {
                // Undoes Attack1's room setup (cannon SortingLayerControll back on, wall ground
                // collider off), cancels its laser and cannon animations, and stops the side traps
                // before Attack2 starts.
                groundColliderWhenAtWall.SetActive(false);
                sortingLayersForCannons[0].enabled = true;
                sortingLayersForCannons[1].enabled = true;


                StopCoroutine("Attack1");
                StopCoroutine("SwordsStrike");
                laserSightActive = false;
                StopCoroutine("LaserSight");
                groundTarget.enabled = false;
                redLaser.SetActive(false);
                laserSound.SetActive(false);
                myAnim.SetInteger("ActionNum2", 0);
                myAnim.SetInteger("ActionNum", 0);
                if (currentPhase == 1)
                {
                    for (int i = 0; i < trapsLeft.Length; i++)
                    {
                        if (trapsLeft[i].gameObject.activeSelf)
                        {
                            trapsLeft[i].StopShooting();
                        }
                        if (trapsRight[i].gameObject.activeSelf)
                        {
                            trapsRight[i].StopShooting();
                        }
                    }
                }
                StartCoroutine(Attack2());
            }
        }
    }

    IEnumerator RedCrystalProjectiles(Vector3 position)
    {
        // After 0.5 s fires eight first-kind projectiles 45° apart at 6 units per second.
        yield return new WaitForSeconds(0.5f);
        for (int i = 0; i < 8; i++)
        {
            Vector3 direction = Quaternion.AngleAxis(45 * i, Vector3.down) * Vector3.right;
            direction = new Vector3(direction.x, direction.z, 0).normalized;
            Instantiate(cannonProjectiles[0], position + direction * 0.25f, Quaternion.identity).GetComponent<Rigidbody2D>().velocity = direction * 6f;
        }
    }

    public void SwordAttack()
    {
        StartCoroutine("SwordsStrike");
    }

    IEnumerator SwordsStrike()
    {
        // Aim is fixed when the strike starts; the line goes that way after 0.3 s even if the
        // player moves.
        Vector3 direction = (playerGround.transform.position - transform.position).normalized;
        direction = Vector3.ClampMagnitude(direction, 1.2f);

        yield return new WaitForSeconds(0.3f);

        int maxProjectiles = 20;
        float distance = 2f;
        Vector3 startPosition = transform.position + (Vector3.down * 0.75f);
        // The nearest wall sizes the line: floor((d - 1.4) / 2) swords, capped at 20 and at least
        // 1, then one more, 0.125 s apart. A wall 9.4 away gives 5 swords at 2 to 10 units; with
        // no hit the distance is 0, giving 2.
        RaycastHit2D hit = Physics2D.Raycast(startPosition, direction, Mathf.Infinity, wallLayer);
        int firstIteration = Mathf.FloorToInt((hit.distance - (distance * 0.7f)) / distance);
        if (maxProjectiles > firstIteration)
        {
            maxProjectiles = firstIteration;
        }
        if (maxProjectiles <= 0)
        {
            maxProjectiles = 1;
        }
        int maxProjectilesHolder = maxProjectiles;
        maxProjectiles = (maxProjectilesHolder) + 1;

        for (int i = 0; i < maxProjectiles; i++)
        {
            SpawnSword(startPosition + (direction * (distance * (i + 1))), true);
            yield return new WaitForSeconds(0.125f);
        }
    }

    public void SpawnSword(Vector3 position, bool randomizeAngle)
    {
        GameObject go = Instantiate(swordStrike, position, Quaternion.identity);
        if (randomizeAngle)
        {
            // Tilts the sword up to 10° either way about z.
            go.transform.rotation = Quaternion.AngleAxis(Random.Range(-10f, 10f), new Vector3(0f, 0f, 1f));
        }
    }
    public void CannonShoot(int spawnPointNum)
    {
        // The loop body runs once. It aims at the player, then adds a random spread of ±30° for
        // kind 0 or ±60° for kind 1, and the shot flies at 6 units per second.
        for (int i = 0; i < 1; i++)
        {
            Vector3 position = cannonShootPoints[spawnPointNum].position;
            GameObject go = Instantiate(cannonProjectiles[currentProjectile], position, Quaternion.identity);
            Vector2 direction = (GameManager.instance.playerAttack.transform.position - go.transform.position).normalized;
            // Angle gives degrees clockwise from up; negating it and rotating up about z points
            // back at the player, so a player due right gives 90 and a rightward shot.
            float angle = -Angle(direction);
            float offsetAngle = 30 * (currentProjectile + 1);
            direction = Quaternion.AngleAxis(angle + Random.Range(-offsetAngle, offsetAngle), Vector3.forward) * Vector3.up;
            go.GetComponent<Rigidbody2D>().velocity = direction * 6f;
        }
        audioSource2.pitch = Random.Range(0.9f, 1.1f);
        audioSource2.PlayOneShot(cannonShootSound);
    }

    public static float Angle(Vector2 p_vector2)
    {
        // Maps Atan2(x, y), measured clockwise from up in -180..180, into 0..360; e.g. (-1, 0)
        // gives -90, returned as 270.
        if (p_vector2.x < 0)
        {
            return 360 - (Mathf.Atan2(p_vector2.x, p_vector2.y) * Mathf.Rad2Deg * -1);
        }
        else
        {
            return Mathf.Atan2(p_vector2.x, p_vector2.y) * Mathf.Rad2Deg;
        }
    }

    

    private void OnTriggerEnter2D(Collider2D other)
    {
        // One hit per flash: several projectiles entering in the same physics step count once.
        if (isDamagedThisFrame)
        {
            return;
        }
        // Hits need the damage collider's object active and some budget left.
        if (damageCollider.gameObject.activeSelf && maxDamageThisCycle > 0)
        {
            isDamagedThisFrame = true;
            if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
            {
                // Only the x part of ReturnDamage's result is used.
                float damage = other.GetComponent<PlayerDamage>().ReturnDamage(transform.position).x;
                if (GameManager.instance.runSettings.currentRelics.Contains(4))
                {
                    damage *= 1f + GameManager.instance.GetRelicValue(4) * 0.01f;
                }
                
                // Damage carrying either of these damage IDs counts double.
                if (GameManager.instance.CheckDamageID(other.GetComponent<PlayerDamage>().damageID, 21) || GameManager.instance.CheckDamageID(other.GetComponent<PlayerDamage>().damageID, 23))
                {
                    damage *= 2;
                }

                maxDamageThisCycle -= damage;
                health -= damage;

                // Caps the window's total by subtracting the negative remainder, which adds the
                // overflow back: 100 left and a 150 hit give budget -50 and health -150 then +50,
                // a net 100.
                if (maxDamageThisCycle < 0)
                {
                    health -= maxDamageThisCycle;
                    if (GameManager.instance.runSettings.currentRelics.Contains(227))
                    {
                        GameManager.instance.procketRelics.RelicProcked(227, 2f);
                    }
                }

                if (GameManager.instance.runSettings.currentRelics.Contains(257))
                {
                    // With relic 257, dropping below half health switches to phase two mid-fight.
                    if (health / maxHealth < 0.5f && currentPhase == 0)
                    {
                        currentPhase = 1;
                        
                        Instantiate(phaseChangeExplosion, this.transform.position, Quaternion.identity);
                        materialBase = materialPhaseTwo;
                        sprite.material = materialPhaseTwo;
                    }
                }


                // StopAllCoroutines ends every attack, laser, move and window before Death starts,
                // and health is pinned at 0.
                if (health <= 0)
                {
                    health = 0;
                    StopAllCoroutines();
                    StartCoroutine("Death");
                }
                StopCoroutine("FlashInum");
                StartCoroutine("FlashInum");
            }
            else
            {
                // Other colliders release the gate at once so they don't block a real hit.
                isDamagedThisFrame = false;
            }
        }
    }

    
    IEnumerator FlashInum()
    {
        // Flashes white, reopens the hit gate after one physics step, plays one of three hit
        // sounds at random pitch, and restores materialBase after 0.1 s.
        sprite.material = materialSolidWhite;
        yield return new WaitForFixedUpdate();
        isDamagedThisFrame = false;
        audioSource.pitch = Random.Range(0.9f, 1.1f);
        audioSource.volume = 1;
        switch (Random.Range(0, 3))
        {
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

    IEnumerator Death()
    {
        // Removes the room block and disables the damage collider before the death sequence.
        spawnBlockObject.SetActive(false);
        damageCollider.enabled = false;

        // The achievement unlocks only when no positive run modifier is enabled.
        if (GameManager.instance.isSteamBuild && !GameManager.instance.runSettings.anyPositiveModifierEnabled)
        {
            GameManager.instance.steamIntegration.UnlockAchievement("ACH_DefeatBoss3");
        }

        // Fifteen explosions 0.2 s apart (3 s) land around a point 1.2 units above the boss; the
        // sprite turns white after the thirteenth.
        for (int i = 0; i < 15; i++)
        {
            Vector3 offset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0);
            Instantiate(explosionPrefab, transform.position + offset + new Vector3(0f, 1.2f, 0), Quaternion.Euler(0f, 0f, Random.Range(0, 360)));
            yield return new WaitForSeconds(0.2f);
            if (i == 12)
            {
                sprite.material = materialSolidWhite;
            }
        }

        foreach (var item in GetComponentsInChildren<SpriteRenderer>())
        {
            item.enabled = false;
        }
        sprite.enabled = false;

        int coinCount = 21;

        // Relic 45 multiplies the 21 coins by its value rounded to an int, e.g. 2 gives 42.
        if (GameManager.instance.runSettings.currentRelics.Contains(45))
        {
            coinCount *= Mathf.RoundToInt(GameManager.instance.GetRelicValue(45));
            GameManager.instance.procketRelics.RelicProcked(45, 2f);
        }

        GameManager.instance.GetComponent<Currency>().SpawnRandomSHAIT(coinCount, 7);
        GameManager.instance.playerLevelManager.SpawnExperience(transform.position, true, false);
        // The gem spawns while unlockedGems[2] is negative; otherwise the stairs are told the room
        // is cleared.
        if (GameManager.instance.saveLoad.unlockedGems[2] < 0)
        {
            Instantiate(gemPrefab, new Vector3(0, 0, -0.14f), Quaternion.identity);
        }
        else
        {
            FindObjectOfType<Stairs>().RoomCleared();
        }

        GameManager.instance.powerUpManager.DropHealth(new Vector3(-1.5f, 0f, -0.14f), false);
        GameManager.instance.powerUpManager.DropHealth(new Vector3(1.5f, 0f, -0.14f), false);

        cameraController.target = GameManager.instance.playerAttack.gameObject;

        GameManager.instance.statCounter.StatChange(10, 1);

        // Ending at full health with relic 55 not yet unlocked queues relic 55 as new.
        if (GameManager.instance.runSettings.playerMaxHP == GameManager.instance.runSettings.playerHealthHolder && GameManager.instance.saveLoad.unlockedRelics[55] != 1)
        {
            GameManager.instance.newStuff.Add(55);
        }

        // The no-damage achievement needs no hit this room and the same modifier condition.
        if (!GameManager.instance.wasHitThisRoom)
        {
            if (GameManager.instance.isSteamBuild && !GameManager.instance.runSettings.anyPositiveModifierEnabled)
            {
                GameManager.instance.steamIntegration.UnlockAchievement("ACH_DefeatBoss3NoDamage");
            }
        }


        // Reports the defeat before removing the boss object.
        FindObjectOfType<GM_Boss3>().BossDefeated();
        Destroy(this.gameObject);
    }
}
