/*
 * Runs the HUD, intro and wrap-up for a fight against Boss2. It follows the same path as the other
 * boss managers: Start sizes the health slider and prepares the scene, and StartBoss sets
 * gameHasStarted so Update keeps the health text and slider in step with boss.health. The
 * StartGame coroutine waits 4 seconds before returning control and also switches the progress bar
 * animator to state 2 at that point. BossDefeated moves the run to the next level, applies relic 8
 * and resets per-level flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class GM_Boss2 : MonoBehaviour
{
    public bool gameHasStarted;
    public Animator progressBar;
    public Slider progressBarHandle;
    public Text progressText;
    float barValueHolder;

    [SerializeField] Animator controlsAnim;
    public Boss2 boss;
    Stairs stairs;
    AudioSource audioSource;
    public AudioClip newWaveSound;

    private void Start()
    {
        stairs = FindObjectOfType<Stairs>();
        audioSource = GetComponent<AudioSource>();
        gameHasStarted = false;
        // The slider's maximum is taken once, here, so later changes to the boss's maximum health
        // would not rescale it. The value starts at 0 so the bar visibly fills once updates begin.
        progressBarHandle.maxValue = boss.health;
        progressBarHandle.value = 0;
        barValueHolder = progressBarHandle.value;

        if (controlsAnim == null)
        {
            controlsAnim = GameObject.Find("Controls").GetComponent<Animator>();
        }

        // Assumes a PlayerMovement object with an Animator exists in the scene when Start runs.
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
            // Each frame the slider moves a fraction 6 × deltaTime of the remaining gap toward the
            // health value. At 30 fps that is 20%: a gap of 100 shrinks to 80, then to 64.
            progressBarHandle.value = Mathf.Lerp(progressBarHandle.value, boss.health, 6 * Time.deltaTime);
        }
    }

    #region Start_Next_Wave
    public void StartBoss()
    {
        StartCoroutine("StartGame");
        gameHasStarted = true;
        // The boss is started in the same frame as the intro coroutine, while the player stays
        // locked until the 4 second wait ends.
        boss.StartBoss();
    }

    IEnumerator StartGame()
    {
        audioSource.PlayOneShot(newWaveSound);

        yield return new WaitForSeconds(4);

        controlsAnim.SetInteger("ActionNum", 1);
        FindObjectOfType<PlayerAttack>().canMove = true;

        // Switches the bar animator to state 2 in the same step that frees the player.
        // BossDefeated later sets it back to 0.
        progressBar.SetInteger("ActionNum", 2);
        yield return new WaitForSeconds(1);

        barValueHolder = boss.health;
        // Drops the second pathfinding graph one second after control returns. At least two graphs
        // must be loaded, or the index fails.
        AstarPath.active.data.RemoveGraph(AstarPath.active.data.graphs[1]);
    }
    #endregion

    public void BossDefeated()
    {
        progressBar.SetInteger("ActionNum", 0);
        GameManager.instance.runSettings.levelNumber++;

        if (GameManager.instance.runSettings.currentRelics.Contains(8))
        {
            GameManager.instance.playerHealth.HealthChange(0, Mathf.RoundToInt(GameManager.instance.GetRelicValue(8)), 0);
            GameManager.instance.procketRelics.RelicProcked(8);
        }

        GameManager.instance.runSettings.bossTelegraphed = false;
        // Cleared together with bossTelegraphed, so the next level begins with these run counters
        // reset.
        GameManager.instance.runSettings.treasureGolbinsSpawned = 0; //reset treasure goblin counter

        StartCoroutine(EndMusic());
    }

    IEnumerator EndMusic()
    {
        yield return new WaitForSeconds(3);
        // Runs 3 seconds after BossDefeated.
        GameManager.instance.musicManager.StopMusic(4);
    }
}
