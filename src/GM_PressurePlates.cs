/*
 * Runs a room that is won by pressing a set number of pressure plates. GenerateRoom places the
 * plates and wires each plate's trigger to PlatePressed with that plate's position; the slider's
 * value doubles as the press count. Each press spawns enemies around the plate, and the press that
 * reaches the total starts a wait that clears the room once no enemies are alive. StartGame plays
 * the intro, shows the counter and resets its text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Pathfinding;

public class GM_PressurePlates : MonoBehaviour
{
    public List<PressurePlate> presurePlates;

    public Animator counter;
    public Slider presurePlateSlider;
    public TextMeshProUGUI presurePlateCountText;

    [SerializeField]
    private Animator controlsAnim;

    private int numberOfPressurePlates;

    private AudioSource audioSource;
    public AudioClip newWaveSound;

    public GameObject pressurePlate;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        GenerateRoom();

        if (controlsAnim == null) { controlsAnim = GameObject.Find("Controls").GetComponent<Animator>(); }
    }

    private void GenerateRoom()
    {

        // Progression 0 gives 1 plate, 0.5 gives 3 and 1 gives 5.
        numberOfPressurePlates = 1 + Mathf.RoundToInt(GameManager.instance.GetDungeonProgression() * 4);    //1.0, 3.4, 4.0(3)

        presurePlateSlider.maxValue = numberOfPressurePlates;
        presurePlateSlider.value = 0;

        for (int i = 0; i < numberOfPressurePlates; i++)
        {
            GameObject plate = Instantiate(pressurePlate, GameManager.instance.GetRandomWalkableBIG(), Quaternion.identity);

            // plate is declared inside the loop, so each listener captures its own plate and
            // reports the right position.
            plate.GetComponent<PressurePlate>().triggerFunction.AddListener(delegate { PlatePressed(plate.transform.position); });

            AstarPath.active.Scan() ;

        }
    }

    public void PlatePressed(Vector3 location)
    {
        presurePlateSlider.value += 1;
        presurePlateCountText.text = presurePlateSlider.value.ToString() + "/" + numberOfPressurePlates.ToString();

        StartCoroutine(SpawnEnemies(location));

        if (presurePlateSlider.value >= numberOfPressurePlates)
        {
            StartCoroutine(WaitForEnemiesToDie());
        }
    }

    private System.Collections.IEnumerator SpawnEnemies(Vector3 location)
    {
        // Example: level 2 gives 6, or 9 in the flagged room. Level 3 gives 10.5 there, which
        // Mathf.RoundToInt rounds to the even number 10.
        int numberOfEnemies = 4 + GameManager.instance.runSettings.levelNumber;

        if (GameManager.instance.GetCurrentRoomArray()[4] == 1)   //we are in the challange room
        {
            numberOfEnemies = Mathf.RoundToInt(numberOfEnemies * 1.5f);
        }

        for (int i = 0; i < numberOfEnemies; i++)
        {
            yield return new WaitForSeconds(0.1f);
            GameManager.instance.SpawnRandomEnemy(GetSpawnLocation(location));
        }
    }

    private Vector3 GetSpawnLocation(Vector3 location)
    {
        // The offsets run from -3 to 3 because the integer Random.Range excludes 4. The loop
        // accepts the node nearest the plate itself even if that node is unwalkable.
        float randomX = Random.Range(-3, 4);
        float randomY = Random.Range(-3, 4);
        NNInfo nearestGrid = AstarPath.active.GetNearest(location + new Vector3(randomX, randomY, 0));

        while (! nearestGrid.node.Walkable && nearestGrid.node != AstarPath.active.GetNearest(location).node)
        {
            randomX = Random.Range(-3, 4);
            randomY = Random.Range(-3, 4);
            nearestGrid = AstarPath.active.GetNearest(location + new Vector3(randomX, randomY, 0));
        }

        return (Vector3)nearestGrid.node.position;
    }

    private System.Collections.IEnumerator WaitForEnemiesToDie()
    {
        // The delay gives the last press's spawns time to reach the alive list before the list is
        // polled.
        yield return new WaitForSeconds(1f);

        while (GameManager.instance.enemyListAlive.Count > 0)
        {
            yield return new WaitForEndOfFrame();       // this is needed since enemies may die without info sent to this controler, so the room wont finish
        }

        FindObjectOfType<Stairs>().RoomCleared();
    }

    public void StartGame()
    {
        // Stopping first makes a repeated call restart the sequence.
        StopCoroutine("StartGameInum");
        StartCoroutine("StartGameInum");
    }

    private System.Collections.IEnumerator StartGameInum()
    {
        audioSource.PlayOneShot(newWaveSound);
        yield return new WaitForSeconds(0.5f);

        controlsAnim.SetInteger("ActionNum", 1);
        FindObjectOfType<PlayerAttack>().canMove = true;

        counter.SetInteger("ActionNum", 1);
        presurePlateCountText.text = "0/" + numberOfPressurePlates.ToString();
    }
}
