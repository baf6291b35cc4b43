/*
 * Runs a wave-based challenge room. The game manager calls StartGoldChallengeGM, whose StartGame
 * coroutine turns on the controls and player movement and then starts the first Wave. Each Wave
 * spawns a fixed enemy mix for its number and may run the fireball traps. It then waits until the
 * room has stayed clear, stops the traps and drops a reward that doubles each wave. Finally it
 * either clears the room through the stairs or raises the switches so the player picks Continue or
 * Leave through ConfirmSelection, and waveInProgress blocks those picks while a wave runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GM_GoldChallenge : MonoBehaviour
{
    [SerializeField]  private Stairs stairs;
    [SerializeField] private Animator controlsAnim;
    [SerializeField] private Animator[] switches;

    private bool gameHasStarted = false;
    /// <summary>
    /// True from the start of Wave until the player is offered a choice again; it stays true after
    /// the final wave, so later switch presses are ignored.
    /// </summary>
    private bool waveInProgress = false;
    /// <summary>
    /// Incremented at the start of each Wave, so it reads 1 to 4 during waves and selects both the
    /// spawn set and the reward size.
    /// </summary>
    private int waveNumber = 0;

    //traps
    [SerializeField] private FireballTrap[] fireballTraps; 

    [Header("Sound")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip newWaveSound;
    [SerializeField] private AudioClip quitSound;

    void Start()
    {
        // Overrides any serialized stairs reference with the first Stairs found in the scene.
        stairs = FindObjectOfType<Stairs>();
        if (controlsAnim == null)
        {
            controlsAnim = GameObject.Find("Controls").GetComponent<Animator>();
        }
    }

    /// <summary>
    /// Labels for the two switches; any other number leaves the description empty.
    /// </summary>
    public string GetSwitchDescription(int switchNum)
    {
        string description = "";

        switch (switchNum)
        {
            case 0:
                description = "Continue";
                break;
            case 1:
                description = "Leave";
                break;
        }

        return description;
    }

    /// <summary>
    /// Switch 0 starts the next wave and switch 1 leaves by clearing the room early; presses during
    /// a wave do nothing.
    /// </summary>
    public void ConfirmSelection(int switchNum)
    {
        if (waveInProgress)
        {
           return;
        }
       

        // Every accepted press, even an unknown number, resets all switches to ActionNum 0 before
        // acting.
        for (int i = 0; i < switches.Length; i++)
        {
            switches[i].SetInteger("ActionNum", 0);
        }

        switch (switchNum)
        {
            case 0:
                StartCoroutine(Wave());
                audioSource.PlayOneShot(newWaveSound);
                break;
            case 1:
                stairs.RoomCleared();
                audioSource.PlayOneShot(quitSound);
                break;
        }
    }
    IEnumerator Wave()
    {
        waveInProgress = true;
       

        waveNumber++;
        switch (waveNumber)
        {
            case 1:
                for (int i = 0; i < 6; i++)
                {
                    GameManager.instance.SpawnEnemyFromCurrentFloor(1, GameManager.instance.GetRandomWalkableSMALL());
                    yield return new WaitForSeconds(0.05f);
                }
                for (int i = 0; i < 2; i++)
                {
                    GameManager.instance.SpawnEnemyFromCurrentFloor(2, GameManager.instance.GetRandomWalkableSMALL());
                    yield return new WaitForSeconds(0.05f);
                }
                break;
            case 2:
                for (int i = 0; i < 4; i++)
                {
                    GameManager.instance.SpawnEnemyFromCurrentFloor(1, GameManager.instance.GetRandomWalkableSMALL());
                    yield return new WaitForSeconds(0.05f);
                }
                for (int i = 0; i < 6; i++)
                {
                    GameManager.instance.SpawnEnemyFromCurrentFloor(2, GameManager.instance.GetRandomWalkableSMALL());
                    yield return new WaitForSeconds(0.05f);
                }
                break;
            case 3:
                // Waves 3 and 4 run every fireball trap, and the traps are stopped only after the
                // room is clear.
                for (int f = 0; f < fireballTraps.Length; f++)
                {
                    fireballTraps[f].StartShooting();
                }
                for (int i = 0; i < 6; i++)
                {
                    GameManager.instance.SpawnEnemyFromCurrentFloor(1, GameManager.instance.GetRandomWalkableSMALL());
                    yield return new WaitForSeconds(0.05f);
                }
                for (int i = 0; i < 4; i++)
                {
                    GameManager.instance.SpawnEnemyFromCurrentFloor(2, GameManager.instance.GetRandomWalkableSMALL());
                    yield return new WaitForSeconds(0.05f);
                }
                for (int i = 0; i < 4; i++)
                {
                    GameManager.instance.SpawnEnemyFromCurrentFloor(3, GameManager.instance.GetRandomWalkableSMALL());
                    yield return new WaitForSeconds(0.05f);
                }
                break;
            case 4:
                // Wave 4 rewrites the eight-step firing patterns of the first four traps before
                // starting them, so it needs at least four traps assigned.
                fireballTraps[0].firePatteren = new bool[ 8] { true, true, false, false, true, false, false, false };
                fireballTraps[1].firePatteren = new bool[ 8] { false, false, true, true, false, false, true, false };
                fireballTraps[2].firePatteren = new bool[ 8] { true, false, false, false, true, true, false, false };
                fireballTraps[3].firePatteren = new bool[ 8] {false, false, true, false, false, false, true, true };
                for (int f = 0; f < fireballTraps.Length; f++)
                {
                    fireballTraps[f].StartShooting();
                }
                for (int i = 0; i < 4; i++)
                {
                    GameManager.instance.SpawnEnemyFromCurrentFloor(1, GameManager.instance.GetRandomWalkableSMALL());
                    yield return new WaitForSeconds(0.05f);
                }
                for (int i = 0; i < 4; i++)
                {
                    GameManager.instance.SpawnEnemyFromCurrentFloor(2, GameManager.instance.GetRandomWalkableSMALL());
                    yield return new WaitForSeconds(0.05f);
                }
                for (int i = 0; i < 4; i++)
                {
                    GameManager.instance.SpawnEnemyFromCurrentFloor(3, GameManager.instance.GetRandomWalkableSMALL());
                    yield return new WaitForSeconds(0.05f);
                }
                for (int i = 0; i < 4; i++)
                {
                    GameManager.instance.SpawnEnemyFromCurrentFloor(3, GameManager.instance.GetRandomWalkableSMALL());
                    yield return new WaitForSeconds(0.05f);
                }
                break;
        }

        yield return new WaitForSeconds(1f);

        // The timer counts down only on frames with no living enemies and is not reset if enemies
        // reappear, so the wave ends after a total of 1.5 seconds of clear frames following the 1
        // second pause.
        float timer = 1.5f;
        while (timer > 0)
        {
            while (GameManager.instance.enemyListAlive.Count > 0)
            {
                yield return new WaitForEndOfFrame();
            }
            timer -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        for (int f = 0; f < fireballTraps.Length; f++)
        {
            fireballTraps[f].StopShooting();
        }

        // The reward scale is 2 to the power of waveNumber minus 1: wave 1 gives
        // SpawnRandomSHAIT(10, 3), wave 3 gives factor 4 and (40, 12), and wave 4 gives factor 8
        // and (80, 24).
        int waveModifier = Mathf.RoundToInt(Mathf.Pow(2, waveNumber-1));
        GameManager.instance.currency.SpawnRandomSHAIT(waveModifier * 10 ,waveModifier * 3); ;
        yield return new WaitForSeconds(1f);

        //check to see if you finished the challenge and open the stairs
        if (waveNumber >= 4 || (waveNumber >= 3 && GameManager.instance.runSettings.levelNumber < 2))
        {
            // The challenge ends after wave 4, or already after wave 3 when the run's levelNumber
            // is below 2; waveInProgress stays true, so no further wave can start.
            for (int i = 0; i < switches.Length; i++)
            {
                switches[i].SetInteger("ActionNum", 0);
            }
            stairs.RoomCleared();
        }
        else
        {
            for (int i = 0; i < switches.Length; i++)
            {
                // Otherwise the switches are raised to ActionNum 1 and input reopens for
                // ConfirmSelection.
                switches[i].SetInteger("ActionNum", 1);
            }
            waveInProgress = false;
        }

       

    }

    //called by GM
    public void StartGoldChallengeGM()
    {
        StartCoroutine("StartGame");
    }

    /// <summary>
    /// Waits half a second for the start sound, then turns on the controls animation and player
    /// movement, and waits one more second before the first wave.
    /// </summary>
    IEnumerator StartGame()
    {
        gameHasStarted = true;
        audioSource.PlayOneShot(newWaveSound);
        yield return new WaitForSeconds(0.5f);
        controlsAnim.SetInteger("ActionNum", 1);
        GameManager.instance.playerAttack.canMove = true;
        yield return new WaitForSeconds(1f);
        StartCoroutine(Wave());

    }
}
