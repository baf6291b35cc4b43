/*
 * Runs a room where killing enemies charges a statue until it reaches a target. Start sets the
 * target from dungeon progression and level, doubled in big rooms, and registers this statue with
 * GameManager. StartGame begins two loops that share the roomCleared flag: one spawns enemy waves
 * every 6 seconds, and one turns new kills into charge every 0.1 seconds. When charge reaches the
 * target, the room is cleared, both loops end and the statue unregisters itself. Separately,
 * CreateRipple starts a repeating sweep that hits every living enemy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class GM_ChargeStatue : MonoBehaviour
{
    [SerializeField] Animator controlsAnim;
    Animator myAnim;
    /// <summary>
    /// Charge needed to clear the room. It is filled only by ChargeBarControl, at 100 per kill.
    /// </summary>
    public float maxCharge;
    public float currentCharge;
    GameObject powerBar;
    public Slider powerBarHandle;
    float barValueHolder;
    public RipplePostProcessor ripplePostProcessor;
    AudioSource audioSource;
    public AudioClip newWaveSound;
    public AudioClip chargeBlip;
    int numOfChilds;
    public GameObject enemyParticles;
    public bool startKilling;
    public bool hasStarted;
    bool roomCleared;
    /// <summary>
    /// The kill counter at the last check. Only the difference from this value adds charge.
    /// </summary>
    private int previousKilledCount;
    
    void Start()
    {
        // The baseline is taken when the statue loads, so kills already counted this round are not
        // turned into charge.
        previousKilledCount = GameManager.instance.runSettings.enemiesKilledThisRound;
        GameManager.instance.chargeStatue = this;
        // The target is 300 × √(progression × 20 + 1) × √(levelNumber). At progression 0 and level
        // 1 it is 300, which is 3 kills. At progression 0.5 and level 4 it is 300 × √11 × 2 ≈
        // 1990. At level 0 the target is 0, so the first charge check clears the room.
        maxCharge = 300 * Mathf.Sqrt(GameManager.instance.GetDungeonProgression() * 20 + 1) * Mathf.Sqrt(GameManager.instance.runSettings.levelNumber);
        if (GameManager.instance.GetCurrentRoomArray()[4] == 1)
        {
            maxCharge *= 2;
        }

        myAnim = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        powerBarHandle.maxValue = maxCharge;
        powerBarHandle.value = 0;
        numOfChilds = transform.childCount;

        if (controlsAnim == null)
        {
            controlsAnim = GameObject.Find("Controls").GetComponent<Animator>();
        }

        // The bar is found by name and animated here; powerBarHandle is the slider whose value
        // shows the charge.
        powerBar = GameObject.Find("ProgressBar");
    }
    #region Start_Game
    public void StartGame()
    {
        // Calls after the first are ignored because hasStarted limits setup to one run.
        if (hasStarted) return;
        StopCoroutine("StartGameInum");
        StartCoroutine("StartGameInum");
    }

    IEnumerator StartGameInum()
    {
        if (!hasStarted)
        {
            hasStarted = true;
            audioSource.PlayOneShot(newWaveSound);
            yield return new WaitForSeconds(0.5f);

            controlsAnim.SetInteger("ActionNum", 1);
            GameManager.instance.playerAttack.canMove = true;
            // Points the target indicator at the statue once the player can move.
            GameManager.instance.SetTargetIndicator(transform.position, transform);

            powerBar.GetComponent<Animator>().SetInteger("ActionNum", 1);
            barValueHolder = maxCharge;
            // Both loops are started by string name, so ChargeBarControl can stop SpawnEnemies by
            // that name.
            StartCoroutine("SpawnEnemies");
            StartCoroutine("ChargeBarControl");
        }
    }
    #endregion

    public void SpawnParticles(Vector3 position)
    {
        GameObject spawned = Instantiate(enemyParticles, position, Quaternion.identity);
        spawned.SetActive(true);
    }

    IEnumerator SpawnEnemies()
    {
        // The first wave comes 2 seconds after start, then one every 6 seconds until roomCleared
        // is set.
        yield return new WaitForSeconds(2);
        while (!roomCleared)
        {
            StartCoroutine("SpawnInum");
            yield return new WaitForSeconds(6);
        }
    }

    IEnumerator ChargeBarControl()
    {
        float currentChargeHolder = 0;
        while (!roomCleared)
        {
            if (previousKilledCount != GameManager.instance.runSettings.enemiesKilledThisRound) //an enemy is killed
            {
                // A drop in the counter, for example after a reset, updates the baseline without
                // adding or removing charge.
                int killedThismuch = GameManager.instance.runSettings.enemiesKilledThisRound - previousKilledCount;
                previousKilledCount = GameManager.instance.runSettings.enemiesKilledThisRound;

                if (killedThismuch > 0)
                    currentChargeHolder += (100 * killedThismuch);
            }

            if (currentChargeHolder > currentCharge)
            {
                // The displayed charge moves halfway to the target on each 0.1 second tick and
                // snaps to it once within 0.1. For one kill from 0, that gives 50, 75, 87.5 and so
                // on. A blip plays on every tick while it catches up.
                currentCharge = Mathf.Lerp(currentCharge, currentChargeHolder, 0.5f);

                if (currentChargeHolder - currentCharge < 0.1f) currentCharge = currentChargeHolder;

                audioSource.volume = 0.2f;
                // Pitch rises with the fill ratio, from 0.5 when empty to 1.5 when full.
                audioSource.pitch = (currentCharge / maxCharge) + 0.5f;
                audioSource.PlayOneShot(chargeBlip);
                powerBarHandle.value = currentCharge;
            }

            if (currentCharge >= maxCharge)
            {
                GameManager.instance.roomStairs.RoomCleared();
                myAnim.SetInteger("ActionNum", 2);
                StopCoroutine("SpawnEnemies");
                // Setting roomCleared also stops any new SpawnEnemies loop, and break ends this
                // loop in the same tick.
                roomCleared = true;
                GameManager.instance.chargeStatue = null;
                break;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    IEnumerator SpawnInum()
    {
        // A wave is 3 spawn attempts with a cap of 10 living enemies. A big room raises this to 5
        // attempts and a cap of 15.
        int spawnCount = 3;
        int maxSpawnCount = 10;

        //if big room
        if (GameManager.instance.GetCurrentRoomArray()[4] == 1)
        {
            spawnCount += 2;
            maxSpawnCount += 5;
        }

        for (int i = 0; i < spawnCount; i++)
        {
            // The cap is checked before each spawn, so a wave stops adding enemies once the cap is
            // reached even partway through.
            if (GameManager.instance.enemyListAlive.Count < maxSpawnCount)
            {
                GameManager.instance.SpawnRandomEnemy(GameManager.instance.GetRandomWalkableSMALL(), null);
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void CreateRipple()
    {
        StartCoroutine(KillIenum());
    }

    bool isKilling;

    IEnumerator KillIenum()
    {
        // Only one sweep runs at a time. Because nothing in this class resets isKilling, once
        // started the sweep repeats every 0.5 seconds for the life of the component.
        if (isKilling) yield break;
        
        isKilling = true;
        while (isKilling)
        {
            if (GameManager.instance.enemyListAlive.Count > 0)
            {
                // Walks the list backwards and rechecks Count on each step, because hits and the
                // 0.05 second waits can remove enemies from the list while it is being walked.
                for (int i = GameManager.instance.enemyListAlive.Count - 1; i >= 0; i--)
                {
                    if (GameManager.instance.enemyListAlive.Count > i && GameManager.instance.enemyListAlive[i].isAlive)
                    {
                        EnemyBase enemyBase = GameManager.instance.enemyListAlive[i];
                        float damage = 2000;
                        // The hit direction points from the statue out to the enemy.
                        Vector3 hitNormal = (GameManager.instance.enemyListAlive[i].transform.position - transform.position).normalized;
                        List<int> damageTypes = new List<int> { 6, 20 };

                        enemyBase.Hit(damage, hitNormal, damageTypes);

                        yield return new WaitForSeconds(0.05f);
                    }
                }
            }
            yield return new WaitForSeconds(0.5f);
        }
    }
}
