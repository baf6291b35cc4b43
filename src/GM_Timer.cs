/*
 * Runs a kill-target room much like GM_EnemyCount, but with its own formula and rules. Start sizes
 * the target, records the run-wide kill counter as a baseline, finds the progress bar,
 * instructions and controls by name, and shows the instructions. Once the StartGame sequence sets
 * canSpawn, Update spawns batches of up to five whenever this controller's own enemyCount is zero.
 * It also turns growth of the run-wide kill counter into kills and eases the slider toward
 * barValueHolder, which doubles as the remaining count that decides when the room is cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Pathfinding;


public class GM_Timer : MonoBehaviour
{

    public int numberOfEnemies;
    public int enemyCount;
    public int killedCount;
    private int previousKilledCount;
    public bool canSpawn;
    private bool isSpawning;
    public bool gameHasStarted;

    private GameObject progressBar;
    public Slider progressBarHandle;
    public Text progressText;
    private float barValueHolder;

    private Animator instructionsAnim;
    private Animator controlsAnim;

    private Stairs stairs;

    void Start()
    {
        numberOfEnemies = SetNumberOfEnemies();

        previousKilledCount = GameManager.instance.runSettings.enemiesKilledThisRound;
        stairs = FindObjectOfType<Stairs>();

        canSpawn = false;
        gameHasStarted = false;

        progressBar = GameObject.Find("ProgressBar");
        progressBarHandle.maxValue = numberOfEnemies;
        progressBarHandle.value = 0;
        barValueHolder = progressBarHandle.value;
        UpdateNumbers();

        instructionsAnim = GameObject.Find("Instructions").GetComponent<Animator>();
        instructionsAnim.SetInteger("ActionNum", 1);

        controlsAnim = GameObject.Find("Controls").GetComponent<Animator>();
    }


    void Update()
    {
        SpawnControll();
        UpdateProgressBar();
    }

    private int SetNumberOfEnemies()
    {
        // Grows with the square roots of progression and level. Progression 0 on level 1 gives 10,
        // progression 1 on level 1 gives round(31.6) = 32, and progression 0.5 on level 2 gives
        // round(33.2) = 33. The result doubles in the flagged room.
        int numberOfEnemies = Mathf.RoundToInt(10 * Mathf.Sqrt(GameManager.instance.GetDungeonProgression() * 9 + 1) * Mathf.Sqrt(GameManager.instance.runSettings.levelNumber));

        if (GameManager.instance.GetCurrentRoomArray()[4] == 1)
        {
            numberOfEnemies *= 2;
        }

        return numberOfEnemies;
    }


    private System.Collections.IEnumerator StartGame()
    {
        instructionsAnim.SetInteger("ActionNum", 2);
        yield return new WaitForSeconds(0.5f);

        controlsAnim.SetInteger("ActionNum", 1);

        progressBar.GetComponent<Animator>().SetInteger("ActionNum", 1);

        yield return new WaitForSeconds(0.5f);

        canSpawn = true;

        yield return new WaitForSeconds(0.5f);
        // From here on, barValueHolder is both the bar's target and the remaining count that
        // SpawnControll tests.
        barValueHolder = numberOfEnemies;
    }

    private void UpdateNumbers()
    {
        progressText.text = (numberOfEnemies - killedCount).ToString() + "/" + numberOfEnemies.ToString();
    }

    void UpdateProgressBar()
    {
        if (barValueHolder != progressBarHandle.value)
        {
           progressBarHandle.value = Mathf.Lerp(progressBarHandle.value, barValueHolder, 6 * Time.deltaTime);
        }
    }

    private Vector3 GetSpawnLocation()
    {
        GridGraph currentGridGraph = AstarPath.active.data.gridGraph;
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
        // This waits for enemyCount, not the alive list. enemyCount falls only through the
        // kill-counter difference, so a new batch starts once as many kills as spawns have been
        // counted.
        if (canSpawn && enemyCount == 0 && !isSpawning)
        {
            StartCoroutine("SpawnEnemies");
        }

        if (previousKilledCount != GameManager.instance.runSettings.enemiesKilledThisRound)
        {
            int newKilledCount = GameManager.instance.runSettings.enemiesKilledThisRound - previousKilledCount;
            previousKilledCount = GameManager.instance.runSettings.enemiesKilledThisRound;
            killedCount += newKilledCount;
            enemyCount -= newKilledCount;

            // Decremented by kills rather than recomputed, and the room clears when it reaches
            // zero.
            barValueHolder -= newKilledCount;

            UpdateNumbers();

            if (barValueHolder <= 0)
            {
                RoomCleared();
            }
        }
    }

    private System.Collections.IEnumerator SpawnEnemies()
    {
        isSpawning = true;

        yield return new WaitForSeconds(1f);

        for (int i = 0; i < 5; i++)
        {
            // Keeps spawned plus killed at no more than numberOfEnemies. Example: with 12 in
            // total, 10 killed and none alive, the batch spawns only 2.
            if (enemyCount + killedCount < numberOfEnemies)
            {
                enemyCount++;

                Spawn1Knight(GetSpawnLocation());
                yield return new WaitForSeconds(0.2f);
            }
        }

        isSpawning = false;
    }

    private void Spawn1Knight(Vector3 spawnLocation)
    {
        GameManager.instance.SpawnRandomEnemy(spawnLocation, transform);
    }

    private void RoomCleared()
    {
        stairs.RoomCleared();
    }
    
}
