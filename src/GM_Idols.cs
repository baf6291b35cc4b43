/*
 * Runs a room that is won by smashing idols. GenerateRoom places the idols, gives each an ID, a
 * sprite and a link back to this controller, and in the flagged room grows them twice in advance.
 * Each EnemyIdol reports its own destruction through IdolDestroyed, which spawns floor enemies
 * around it and grows the idols that remain. After the last idol, the room clears once no enemies
 * are alive. StartGame only plays the start sound and unlocks movement.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class GM_Idols : MonoBehaviour
{
    public List<EnemyIdol> enemyIdols;
    public Sprite[] idolSprites;

    [SerializeField]
    private Animator controlsAnim;

    private int numberOfIdols;

    private int currentHeight;

    private AudioSource audioSource;
    public AudioClip newWaveSound;
    public AudioClip smashSound;

    public GameObject enemyIdolPrefab;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        GenerateRoom();

        if (controlsAnim == null) { controlsAnim = GameObject.Find("Controls").GetComponent<Animator>(); }
    }

    private void GenerateRoom()
    {
        currentHeight = 0;

        // Example: level 1 with progression 0 gives 3 idols; level 2 with progression 0.5 gives 2
        // + 2 + 1 = 5.
        numberOfIdols = 2 + GameManager.instance.runSettings.levelNumber + Mathf.RoundToInt(GameManager.instance.GetDungeonProgression() * 2);       //2.0, 3.0, 4.0(2)

        int idolSpriteCount = 1;

        for (int i = 0; i < numberOfIdols; i++)
        {
            GameObject enemyIdol = Instantiate(enemyIdolPrefab, GameManager.instance.GetRandomWalkableBIG(), Quaternion.identity);
            enemyIdols.Add(enemyIdol.GetComponent<EnemyIdol>());
            // Indexing by i relies on enemyIdols being empty before this loop.
            enemyIdols[i].enemyID = idolSpriteCount;
            enemyIdols[i].gmIdols = this;

            // Each level owns a block of four sprites starting at (level - 1) * 4. On level 1 the
            // IDs cycle from 1 to 3, on later levels from 1 to 4, so level 2 uses sprite indices 4
            // to 7.
            enemyIdols[i].idolSpriteRenderer.sprite = idolSprites[idolSpriteCount - 1 + ((GameManager.instance.runSettings.levelNumber - 1) * 4)];

            idolSpriteCount++;

            if ((idolSpriteCount > 3 && GameManager.instance.runSettings.levelNumber == 1) || idolSpriteCount > 4) { idolSpriteCount = 1; }

            // Rescans the pathfinding graph after each idol is placed, so the graph includes it.
            AstarPath.active.Scan();

        }

        if (GameManager.instance.GetCurrentRoomArray()[4] == 1)      // We are in the Sapper Room
        {
            // Matches the two Grow calls below, so in this room the first smash spawns 3 enemies
            // instead of 1.
            currentHeight = 2;

            for (int i = 0; i < enemyIdols.Count; i++)
            {
                enemyIdols[i].Grow();
                enemyIdols[i].Grow();
            }
        }
    }

    public void IdolDestroyed(Vector3 location, int enemyID, EnemyIdol idolSelf)
    {
        numberOfIdols--;
        // currentHeight counts smashes, and SpawnEnemies reads it as its enemy count.
        // StartCoroutine runs that read before it returns, so each smash spawns one more enemy
        // than the smash before.
        currentHeight++;

        enemyIdols.Remove(idolSelf);        //onene by one destroys idol enemies for game win indicator

        audioSource.pitch = Random.Range(0.9f, 1.1f);
        audioSource.PlayOneShot(smashSound);

        StartCoroutine(SpawnEnemies(location, enemyID));

        if (numberOfIdols <= 0)
        {
            StartCoroutine(WaitForEnemiesToDie());
        }
        else
        {
            for (int i = 0; i < enemyIdols.Count; i++)
            {
                enemyIdols[i].Grow();
            }
        }
    }

    private System.Collections.IEnumerator SpawnEnemies(Vector3 location, int enemyID)
    {
        int numberOfEnemies = currentHeight;

        for (int i = 0; i < numberOfEnemies; i++) 
        {
            yield return new WaitForSeconds(0.1f);
            GameManager.instance.SpawnEnemyFromCurrentFloor(enemyID, GetSpawnLocation(location));
        }
    }

    private Vector3 GetSpawnLocation(Vector3 location)
    {
        // The integer Random.Range gives offsets from -3 to 3. The loop retries unwalkable nodes
        // but accepts the node nearest the idol's own position even if that node is unwalkable.
        float randomX = Random.Range(-3, 4);
        float randomY = Random.Range(-3, 4);
        NNInfo nearestGrid = AstarPath.active.GetNearest(location + new Vector3(randomX, randomY, 0));

        while (!nearestGrid.node.Walkable && nearestGrid.node != AstarPath.active.GetNearest(location).node)
        {
            randomX = Random.Range(-3, 4);
            randomY = Random.Range(-3, 4);
            nearestGrid = AstarPath.active.GetNearest(location + new Vector3(randomX, randomY, 0));
        }

        return (Vector3)nearestGrid.node.position;
    }

    private System.Collections.IEnumerator WaitForEnemiesToDie()
    {
        yield return new WaitForSeconds(1f);

        while (GameManager.instance.enemyListAlive.Count > 0)
        {
            yield return new WaitForEndOfFrame();       // this is needed since enemies may die without info sent to this controler, so the room wont finish
        }

        FindObjectOfType<Stairs>().RoomCleared();
    }

    public void StartGame()
    {
        // Stopping by name first makes a repeated call restart the sequence instead of running it
        // twice.
        StopCoroutine("StartGameInum");
        StartCoroutine("StartGameInum");
    }

    private System.Collections.IEnumerator StartGameInum()
    {
        audioSource.PlayOneShot(newWaveSound);
        yield return new WaitForSeconds(0.5f);

        controlsAnim.SetInteger("ActionNum", 1);
        FindObjectOfType<PlayerAttack>().canMove = true;
    }
}
