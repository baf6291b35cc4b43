/*
 * Runs a room that is won by killing a set number of enemies. Start works out that number and
 * records the run-wide kill counter as a baseline. Nothing spawns until StartEnemyCountGM runs the
 * StartGame sequence, which sets canSpawn. From then on, Update starts a new batch whenever no
 * enemies are alive, turns growth of the run-wide kill counter into this room's kills, and eases
 * the slider toward barValueHolder. When the kills reach the target, the Stairs found at start is
 * told the room is cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using Pathfinding;

public class GM_EnemyCount : MonoBehaviour
{
    public int numberOfEnemies;
    public int enemyCount;
    public int killedCount;
    private int previousKilledCount;

    public bool canSpawn;
    private bool isSpawning;
    public bool gameHasStarted;

    public GameObject progressBar;
    public Slider progressBarHandle;
    public Text progressText;
    /// <summary>
    /// Target value the slider eases toward. StartGame sets it to numberOfEnemies so the bar fills,
    /// and each kill sets it to the remaining count so the bar drains.
    /// </summary>
    private float barValueHolder;

    [SerializeField]
    private Animator controlsAnim;

    private AudioSource audioSource;

    public AudioClip newWaveSound;

    private Stairs stairs;

    void Start()
    {
        numberOfEnemies = SetNumberOfEnemies();
        audioSource = GetComponent<AudioSource>();

        // Kills are measured as growth of the run-wide counter past this baseline, so kills made
        // before this room are not counted here.
        previousKilledCount = GameManager.instance.runSettings.enemiesKilledThisRound;
        stairs = FindObjectOfType<Stairs>();

        canSpawn = false;
        gameHasStarted = false;

        progressBarHandle.maxValue = numberOfEnemies;
        progressBarHandle.value = 0;
        barValueHolder = progressBarHandle.value;
        UpdateNumbers();

        if (controlsAnim == null) { controlsAnim = GameObject.Find("Controls").GetComponent<Animator>(); }
    }
 
    void Update()
    {
        SpawnControll();
        UpdateProgressBar();
    }

    /// <summary>
    /// Starts at 5, adds the dungeon progression times 10 rounded, adds the level number from level
    /// 2 on, and doubles when index 4 of the room array is 1. Example: progression 0.5 on level 2
    /// gives 5 + 5 + 2 = 12, or 24 in that room.
    /// </summary>
    private int SetNumberOfEnemies()
    {
        float dungeonProgression = GameManager.instance.GetDungeonProgression();

        int numberOfEnemies = 5;
        numberOfEnemies += Mathf.RoundToInt(dungeonProgression * 10);

        if (GameManager.instance.runSettings.levelNumber > 1)
        {
            numberOfEnemies += GameManager.instance.runSettings.levelNumber;
        }

        if (GameManager.instance.GetCurrentRoomArray()[4] == 1)   //we are in the challange room
        {
            numberOfEnemies *= 2;
        }

        return numberOfEnemies;
    }

    public void StartEnemyCountGM()
    {
        StartCoroutine("StartGame");
    }

    private System.Collections.IEnumerator StartGame()
    {
        gameHasStarted = true;

        audioSource.PlayOneShot(newWaveSound);

        yield return new WaitForSeconds(0.5f);

        controlsAnim.SetInteger("ActionNum", 1);
        GameManager.instance.playerAttack.canMove = true;

        progressBar.GetComponent<Animator>().SetInteger("ActionNum", 1);

        yield return new WaitForSeconds(0.5f);

        canSpawn = true;

        yield return new WaitForSeconds(0.5f);
        barValueHolder = numberOfEnemies;
    }

    public void UpdateNumbers()
    {
        progressBarHandle.maxValue = numberOfEnemies;
        progressText.text = (numberOfEnemies - killedCount).ToString() + "/" + numberOfEnemies.ToString();
    }

    void UpdateProgressBar()
    {
        // Each frame moves the slider by the fraction 6 * deltaTime of the remaining gap, about a
        // tenth per frame at 60 fps, so it eases out instead of jumping.
        if (barValueHolder != progressBarHandle.value)
        {
           progressBarHandle.value = Mathf.Lerp(progressBarHandle.value, barValueHolder, 6 * Time.deltaTime);
        }
    }

    private Vector3 GetSpawnLocation()
    {
        GridGraph currentGridGraph = AstarPath.active.data.gridGraph;
        // The int Random.Range excludes its upper bound, so x runs from 0 to width - 2 and y from
        // 0 to depth - 2. Nodes are stored row by row, hence the index y * width + x.
        int randomX = Random.Range(0, AstarPath.active.data.gridGraph.width - 1);
        int randomY = Random.Range(0, AstarPath.active.data.gridGraph.depth - 1);
        GridNode currentGridNode = currentGridGraph.nodes[randomY * currentGridGraph.width + randomX];

        while (!currentGridNode.Walkable)
        {
            randomX = Random.Range(0, AstarPath.active.data.gridGraph.width - 1);
            randomY = Random.Range(0, AstarPath.active.data.gridGraph.depth - 1);
            currentGridNode = currentGridGraph.nodes[randomY * currentGridGraph.width + randomX];
        }

        return (Vector3)currentGridNode.position;
    }

    private void SpawnControll()
    {
        // isSpawning stops a second batch from starting during the one-second wait at the top of
        // SpawnEnemies, while the alive list is still empty.
        if (canSpawn && GameManager.instance.enemyListAlive.Count <= 0 && !isSpawning)
        {
            StartCoroutine("SpawnEnemies");
        }

        if (previousKilledCount != GameManager.instance.runSettings.enemiesKilledThisRound)
        {
            // Taking the difference counts every kill even when several land in one frame.
            int newKilledCount = GameManager.instance.runSettings.enemiesKilledThisRound - previousKilledCount;
            previousKilledCount = GameManager.instance.runSettings.enemiesKilledThisRound;
            killedCount += newKilledCount;
            enemyCount -= newKilledCount;

            barValueHolder = numberOfEnemies - killedCount;

            UpdateNumbers();

            if (numberOfEnemies - killedCount <= 0)
            {
                RoomCleared();
            }
        }
    }

    private System.Collections.IEnumerator SpawnEnemies()
    {
        isSpawning = true;

        yield return new WaitForSeconds(1f);

        // The batch size is 4 plus the level, times 1.5 rounded in the flagged room. Example:
        // level 2 gives 6, or 9 in that room.
        int maxEnemyCount = 4;
        maxEnemyCount += GameManager.instance.runSettings.levelNumber;

        if (GameManager.instance.GetCurrentRoomArray()[4] == 1)     // we are in the sapper room
        {
            maxEnemyCount = Mathf.RoundToInt(maxEnemyCount * 1.5f);
        }

        for (int i = 0; i < maxEnemyCount; i++)
        {
            // Keeps spawned plus killed from passing numberOfEnemies, so the last batch may be
            // smaller than maxEnemyCount.
            if (enemyCount + killedCount < numberOfEnemies)
            {
                enemyCount++;

                SpawnEnemy(GetSpawnLocation());
                yield return new WaitForSeconds(0.2f);
            }
        }

        isSpawning = false;
    }

    private void SpawnEnemy(Vector3 spawnLocation)
    {
        GameManager.instance.SpawnRandomEnemy(spawnLocation, transform);
    }

    private void RoomCleared()
    {
        stairs.RoomCleared();
    }
}
