/*
 * Builds and runs a relic hunt stage. Start sets the stage indicator and stage-specific setup, and
 * sets the difficulty to the stage index plus one, or 4 with relic 240. GenerateRoom then lays
 * that many trap pieces in a row, moves the end room past them and places a relic pickup chosen by
 * rerolling. Each checkpoint calls CheckpointReached, and the last one needed opens the end
 * stairs, opens the deeper stairs before the final stage, and may unlock achievements on the final
 * stage. GoDeeper resets the hunt rarity once the relic is gone.
 */
using Pathfinding;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GM_Traps : MonoBehaviour
{
    public bool dontSpawnRooms;

    public GameObject[] trapRoomPieces;
    public GameObject endRoom;

    public List<PressurePlate> presurePlates;
    public Stairs endStairs;
    public Stairs deeperStairs;

    public SpriteRenderer levelIndicator;
    public Sprite[] levelIndicatorSprites;

    public Animator counter;
    public Slider presurePlateSlider;
    public TextMeshProUGUI presurePlateCountText;

    [SerializeField]
    private Animator controlsAnim;

    public int roomDificultyInt;

    private AudioSource audioSource;
    public AudioClip newWaveSound;

    private GameObject relic;

    public GameObject[] room4excludedObjects;       //turned off the walls and the big area trigger

    void Start()
    {
        // currentRelicHuntRoom is 0 on the first stage and 3 on the last, where the listed objects
        // are turned off.
        levelIndicator.sprite = levelIndicatorSprites[GameManager.instance.currentRelicHuntRoom];
        if (GameManager.instance.currentRelicHuntRoom == 0) { GameManager.instance.statCounter.damageTakenRelicHunt = false; }     //for new achievment for completing relic hunt without taking damage
        else if (GameManager.instance.currentRelicHuntRoom == 3) { for (int i = 0; i < room4excludedObjects.Length; i++) { room4excludedObjects[i].SetActive(false); } }

        // Sets both how many trap pieces spawn and how many checkpoints clear the stage.
        roomDificultyInt = 1 + GameManager.instance.currentRelicHuntRoom;

        if (GameManager.instance.runSettings.currentRelics.Contains(240))      //sudden death
        {
            roomDificultyInt = 4;
        }

        audioSource = GetComponent<AudioSource>();
        GenerateRoom();

        presurePlateSlider.maxValue = roomDificultyInt;
        presurePlateSlider.value = 0;

        if (controlsAnim == null) { controlsAnim = GameObject.Find("Controls").GetComponent<Animator>(); }


        // LateStart waits until the end of the first frame before applying relic 118.
        StartCoroutine(LateStart());
    }

    private System.Collections.IEnumerator LateStart()
    {
        yield return new WaitForEndOfFrame();

        if (GameManager.instance.runSettings.currentRelics.Contains(118) && GameManager.instance.currentRelicHuntRoom == 0)
        {
            // Uses the GameManager's reference when it is set, and otherwise finds PlayerHealth in
            // the scene.
            if (GameManager.instance.playerHealth)
            {
                GameManager.instance.playerHealth.HealthChange(0, 0, Mathf.RoundToInt(GameManager.instance.GetRelicValue(118)));        // Time; In the hole of the old tree
            }
            else
            {
                FindObjectOfType<PlayerHealth>().HealthChange(0, 0, Mathf.RoundToInt(GameManager.instance.GetRelicValue(118)));
            }

            GameManager.instance.procketRelics.RelicProcked(118, 2f);
        }
    }

    public void CheckpointReached()
    {
        // The slider value doubles as the checkpoint count.
        presurePlateSlider.value += 1;
        presurePlateCountText.text = presurePlateSlider.value.ToString() + "/" + roomDificultyInt.ToString();

        if (presurePlateSlider.value >= roomDificultyInt)
        {
            endStairs.RoomCleared();
            if (GameManager.instance.currentRelicHuntRoom < 3)
            {
                deeperStairs.RoomCleared();
            }
            else
            {
                // Achievements unlock only on Steam builds with no positive modifier. The
                // no-damage one also needs the flag that Start reset on the first stage to still
                // be false.
                if (GameManager.instance.isSteamBuild && !GameManager.instance.runSettings.anyPositiveModifierEnabled)
                {
                    GameManager.instance.steamIntegration.UnlockAchievement("ACH_CompleteAll4StagesRelicHunt");
                    if (!GameManager.instance.statCounter.damageTakenRelicHunt) { GameManager.instance.steamIntegration.UnlockAchievement("ACH_CompleteAll4StagesRelicHuntNoDamage"); }
                }
            }
        }
    }

    private void GenerateRoom()
    {
        if (dontSpawnRooms) { return; }

        // Pieces are drawn without replacement and the pool refills only when it is empty, so no
        // piece repeats until all have been used.
        List<GameObject> trapRoomPieceList = new List<GameObject> (trapRoomPieces);      // so the same one doesnt spawn every level

        for (int i = 0; i < roomDificultyInt; i++)                // Spawn level parts
        {
            int randomNumber = Random.Range(0, trapRoomPieceList.Count);

            // Each piece is 16 units wide. With difficulty 3, pieces sit at x = 0, 16 and 32, and
            // the end room at 16 * 3 - 2 = 46.
            GameObject trapRoomPiece = Instantiate(trapRoomPieceList[randomNumber], Vector3.right * 16 * i,Quaternion.identity);
            trapRoomPieceList.Remove(trapRoomPieceList[randomNumber]);

            if (trapRoomPieceList.Count < 1)
            {
                trapRoomPieceList = new List<GameObject>(trapRoomPieces);
            }
        }

        endRoom.transform.position = Vector3.right * (16 * roomDificultyInt - 2);       // moves end distaince equal to (level pice size * numebr of level pices) - 2

        relic = Instantiate(GameManager.instance.pickUpableRelic, endRoom.transform.position + new Vector3(2, 2.5f, 0), Quaternion.identity);      //GameManager pickUpableRelic also needs to have Texts assigned...
        int relicID = GameManager.instance.GetRandomAvailableRelicID(GameManager.instance.currentHuntRoomRarity);

        int cycles = 0;
        int bonusCycles = 0;
        // Rerolls while the ID is disabled for relic hunts or is gem-specific. Every 200 failed
        // rerolls raise the rarity passed in by one, and once rarity plus bonus exceeds 4 it falls
        // back to ID 238; from rarity 3 that takes about 400 failures.
        while (GameManager.instance.runSettings.relicHuntDissabledRelics.Contains(relicID) || GameManager.instance.gemSpecificRelics.Contains(relicID))
        {
            cycles++;
            relicID = GameManager.instance.GetRandomAvailableRelicID(GameManager.instance.currentHuntRoomRarity + bonusCycles);

            if (cycles > 200)
            {
                bonusCycles++;
                cycles = 0;

                if (bonusCycles + GameManager.instance.currentHuntRoomRarity > 4)       //Spawn Salvation Grail...
                {
                    relicID = 238;
                    break;
                }
            }
        }

        relic.GetComponent<RelicPickup>().relicID = relicID;
        relic.GetComponent<RelicPickup>().StartCall();
    }

    public void GoDeeper()
    {
        // Unity compares a destroyed object as equal to null, so the rarity resets only after the
        // relic object has been destroyed.
        if (relic == null)
        {
            GameManager.instance.currentHuntRoomRarity = 0;
        }
    }

    public void StartGame()
    {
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
        presurePlateCountText.text = "0/" + roomDificultyInt.ToString();
    }
}
