/*
 * Runs a boss fight's HUD along with the steps that open and close the fight. Start sizes the
 * health slider to the boss's current health and sets up the player and music. StartBoss sets
 * gameHasStarted, so Update starts refreshing the health text and slider every frame, and it runs
 * StartGame, which gives control to the player after a delay. BossDefeated closes the fight: it
 * advances the run's level, applies relic 8 if held, resets per-level run flags and calls the
 * music manager a few seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class GM_Boss : MonoBehaviour
{
    public bool gameHasStarted;
    public Animator progressBar;
    public Slider progressBarHandle;
    public Text progressText;
    float barValueHolder;

    [SerializeField] Animator controlsAnim;
    public Boss1ScareCrow boss;
    Stairs stairs;
    AudioSource audioSource;
    public AudioClip newWaveSound;

    private void Start()
    {
        stairs = FindObjectOfType<Stairs>();
        audioSource = GetComponent<AudioSource>();
        gameHasStarted = false;
        // The slider's range comes from the boss's health at this moment, so health must already
        // hold its full starting value when Start runs.
        progressBarHandle.maxValue = boss.health;
        progressBarHandle.value = 0;
        barValueHolder = progressBarHandle.value;

        if (controlsAnim == null)
        {
            controlsAnim = GameObject.Find("Controls").GetComponent<Animator>();
        }

        FindObjectOfType<PlayerMovement>().GetComponent<Animator>().SetBool("IsLookingUp", true);

        GameManager.instance.musicManager.StopMusic(2);
    }

    private void Update()
    {
        if (gameHasStarted)
        {
            UpdateNumbers();
            UpdateProgressBar();
        }
    }

    void UpdateNumbers()
    {
        progressText.text = Mathf.RoundToInt(boss.health).ToString();
    }

    void UpdateProgressBar()
    {
        if (boss.health != progressBarHandle.value)
        {
            // Eases toward the health value instead of jumping to it. The factor is 6 × deltaTime,
            // so at 60 fps each frame closes about 10% of the gap: going from 0 toward 500, the
            // bar shows 50 and then 95. This is also what makes the bar fill up from 0 when the
            // fight opens.
            progressBarHandle.value = Mathf.Lerp(progressBarHandle.value, boss.health, 6 * Time.deltaTime);
        }
    }

    #region Start_Next_Wave
    public void StartBoss()
    {
        StartCoroutine("StartGame");
        // Set in the same call that starts the coroutine, so the HUD tracks health straight away
        // while StartGame is still in its 8 second wait.
        gameHasStarted = true;
        boss.StartBoss();
    }

    IEnumerator StartGame()
    {
        audioSource.PlayOneShot(newWaveSound);

        yield return new WaitForSeconds(8);

        controlsAnim.SetInteger("ActionNum", 1);
        FindObjectOfType<PlayerAttack>().canMove = true;
        yield return new WaitForSeconds(1);

        barValueHolder = boss.health;
        // Removes the graph at index 1 after the intro. This needs at least two graphs loaded, and
        // any graph after it moves down one index.
        AstarPath.active.data.RemoveGraph(AstarPath.active.data.graphs[1]);
    }
    #endregion

    public void BossDefeated()
    {
        progressBar.SetInteger("ActionNum", 0);
        GameManager.instance.runSettings.levelNumber++;

        if (GameManager.instance.runSettings.currentRelics.Contains(8))
        {
            // Runs only when relic id 8 is held. Its value, rounded to an int, is passed as the
            // middle argument of HealthChange, and the relic is then reported as triggered.
            GameManager.instance.playerHealth.HealthChange(0, Mathf.RoundToInt(GameManager.instance.GetRelicValue(8)), 0);
            GameManager.instance.procketRelics.RelicProcked(8);
        }

        GameManager.instance.runSettings.bossTelegraphed = false;
        GameManager.instance.runSettings.treasureGolbinsSpawned = 0; //reset treasure goblin counter

        StartCoroutine(EndMusic());
    }

    IEnumerator EndMusic()
    {
        // The music call waits 3 seconds after the defeat.
        yield return new WaitForSeconds(3);
        GameManager.instance.musicManager.StopMusic(4);
    }
}
