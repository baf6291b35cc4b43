/*
 * Runs a room that is cleared by breaking a set of crystals. Start sets the crystal count from the
 * level and dungeon progression, doubled in big rooms, and places each crystal on a random
 * walkable grid node. After StartGame, a 15 second countdown loops: each time it reaches 0, every
 * crystal still standing spawns an enemy. CrystalDestroyed counts crystals down and clears the
 * room at zero. A fast-clear bonus is given if no enemy wave has spawned by then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using Pathfinding;

public class GM_Crystals : MonoBehaviour
{
    public Crystal[] crystals;
    public GameObject crystalPrefab;
    public GameObject timerBar;
    public Slider timerBarHandle;
    public TextMeshProUGUI timerText;
    float barValueHolder;
    [SerializeField] Animator controlsAnim;
    /// <summary>
    /// Seconds between enemy waves. barValueHolder counts down from this value.
    /// </summary>
    int crystalCooldown = 15;
    /// <summary>
    /// Starts as the number of crystals to spawn and then counts the ones still standing. The
    /// crystals array keeps its original length.
    /// </summary>
    public int crystalCount;
    public bool hasSpawnedAtLeastOnce;
    AudioSource audioSource;
    public AudioClip newWaveSound;
    public GameObject fastClearSign;

    void Start()
    {
        // The count is floor((4 + level) × √(progression × 9 + 1)). At level 1 and progression 0
        // that gives 5. At level 2 and progression 1 it gives floor(6 × √10) = 18.
        crystalCount = Mathf.FloorToInt((4 + GameManager.instance.runSettings.levelNumber) * Mathf.Sqrt(GameManager.instance.GetDungeonProgression() * 9f + 1));
        if (GameManager.instance.GetCurrentRoomArray()[4] == 1)
        {
            crystalCount *= 2;
        }

        SpawnCrystals();
        audioSource = GetComponent<AudioSource>();
        timerBarHandle.maxValue = crystalCooldown;
        timerBarHandle.value = 0;
        barValueHolder = crystalCooldown;

        if (controlsAnim == null)
        {
            controlsAnim = GameObject.Find("Controls").GetComponent<Animator>();
        }
    }

    private void Update()
    {
        UpdatetimerBar();
    }

    public void CrystalDestroyed(Vector3 position)
    {
        // Each broken crystal drops experience at its own position before the count goes down.
        GameManager.instance.playerLevelManager.SpawnExperience(position, false, false);
        crystalCount--;

        if (crystalCount <= 0)
        {
            // True only if the countdown never reached 0, which means every crystal was broken
            // within the first 15 seconds of the game starting.
            if (!hasSpawnedAtLeastOnce)
            {
                fastClearSign.SetActive(true);
                GameManager.instance.playerLevelManager.SpawnExperience(GameManager.instance.playerAttack.transform.position, false, true);
                // The integer form of Random.Range excludes its maximum, so 5 to 9 coins are
                // spawned.
                GameManager.instance.currency.SpawnCoins(GameManager.instance.playerAttack.transform.position, Random.Range(5,10));
                if (GameManager.instance.isSteamBuild && GameManager.instance.GetCurrentRoomArray()[4] == 1)
                {
                    GameManager.instance.steamIntegration.UnlockAchievement("ACH_QuickClear");
                }
            }

            FindObjectOfType<Stairs>().RoomCleared();
            // Stopped by name. This works because CountDown is always started with its string
            // name.
            StopCoroutine("CountDown");
            timerBar.GetComponent<Animator>().SetInteger("ActionNum", 3);
        }
    }

    void UpdatetimerBar()
    {
        if (barValueHolder != timerBarHandle.value)
        {
            // Slides the slider toward the seconds remaining, so each one-second step eases down
            // instead of jumping.
            timerBarHandle.value = Mathf.Lerp(timerBarHandle.value, barValueHolder, 6 * Time.deltaTime);
        }
    }

    void SpawnCrystals()
    {
        crystals = new Crystal[crystalCount];

        for (int i = 0; i < crystalCount; i++)
        {
            GameObject spawned = Instantiate(crystalPrefab, GetSpawnLocation(), Quaternion.identity);
            crystals[i] = spawned.GetComponent<Crystal>();
            spawned.transform.SetParent(transform);

            // Rescans the pathfinding graph after each crystal is placed, so walkability is
            // recomputed before the next location is picked.
            AstarPath.active.Scan();
        }
    }

    #region Start_Game
    public void StartGame()
    {
        StopCoroutine("StartGameInum");
        StartCoroutine("StartGameInum");
    }

    IEnumerator StartGameInum()
    {
        audioSource.PlayOneShot(newWaveSound);
        yield return new WaitForSeconds(0.5f);

        controlsAnim.SetInteger("ActionNum", 1);
        FindObjectOfType<PlayerAttack>().canMove = true;

        SpawnIndicators();
        timerBar.GetComponent<Animator>().SetInteger("ActionNum", 1);
        barValueHolder = crystalCooldown;

        StopCoroutine("CountDown");
        StartCoroutine("CountDown");
    }

    void SpawnIndicators()
    {
        for (int i = 0; i < crystals.Length; i++)
        {
            GameManager.instance.SetTargetIndicator(crystals[i].transform.position, crystals[i].transform);
        }
    }
    #endregion

    IEnumerator CountDown()
    {
        // Ticks once per second. Each tick sets the bar animator to state 2 for one frame, then
        // back to 1, and lowers the remaining time by one.
        while (barValueHolder != 0)
        {
            yield return new WaitForSeconds(1);

            timerBar.GetComponent<Animator>().SetInteger("ActionNum", 2);

            yield return new WaitForEndOfFrame();

            timerBar.GetComponent<Animator>().SetInteger("ActionNum", 1);
            barValueHolder--;
            timerText.text = barValueHolder.ToString();
        }

        StopCoroutine("SpawnEnemies");
        StartCoroutine("SpawnEnemies");
        barValueHolder = crystalCooldown;
        // Starts a new CountDown and lets this one finish, so waves keep coming every 15 seconds
        // until CrystalDestroyed stops the loop.
        StartCoroutine("CountDown");
    }

    IEnumerator SpawnEnemies()
    {
        // The first wave removes the chance of a fast-clear bonus.
        hasSpawnedAtLeastOnce = true;
        for (int i = 0; i < crystals.Length; i++)
        {
            // Destroyed crystals are skipped without the 0.1 second wait, so the wave only spaces
            // out the crystals that are still standing.
            if (!crystals[i].isDestroyed)
            {
                yield return new WaitForSeconds(0.1f);
                crystals[i].SpawnEnemy();
            }
        }
    }

    private Vector3 GetSpawnLocation()
    {
        GridGraph grid = AstarPath.active.data.gridGraph;
        // The integer form of Random.Range excludes its maximum, so x falls in 0..width-2 and z in
        // 0..depth-2.
        int rndX = Random.Range(0, AstarPath.active.data.gridGraph.width - 1);
        int rndZ = Random.Range(0, AstarPath.active.data.gridGraph.depth - 1);

        // Nodes are stored row by row. For width 20, the node at x 3 and z 2 is index 2 × 20 + 3 =
        // 43.
        var node = grid.nodes[rndZ * grid.width + rndX];

        // Keeps drawing until it finds a walkable node. The loop only ends if at least one
        // walkable node exists within that range.
        while (!node.Walkable)
        {
            rndX = Random.Range(0, AstarPath.active.data.gridGraph.width - 1);
            rndZ = Random.Range(0, AstarPath.active.data.gridGraph.depth - 1);

            node = grid.nodes[rndZ * grid.width + rndX];
        }
        return (Vector3)node.position;
    }

}
