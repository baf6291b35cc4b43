/*
 * Manages the HUD and intro sequence for a fight against Boss3. gameHasStarted gates all per-frame
 * work: Update refreshes the rounded health text and eases the slider only after StartBoss has
 * run. StartGame waits 5 seconds, returns control and moves the bar animator to state 2, and one
 * second later removes a pathfinding graph. BossDefeated resets that animator to 0, advances the
 * level, applies relic 8, clears per-level flags and ends the music after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class GM_Boss3 : MonoBehaviour
{
    public bool gameHasStarted;
    public Animator progressBarAnim;
    public Slider progressBarHandle;
    public Text progressText;
    float barValueHolder;

    [SerializeField] Animator controlsAnim;
    public Boss3 boss;
    Stairs stairs;
    AudioSource audioSource;
    public AudioClip newWaveSound;

    private void Start()
    {
        stairs = FindObjectOfType<Stairs>();
        audioSource = GetComponent<AudioSource>();
        gameHasStarted = false;
        // Whatever health the boss has at Start becomes the bar's full range. For example, 800
        // health maps the slider to 0..800.
        progressBarHandle.maxValue = boss.health;
        progressBarHandle.value = 0;
        barValueHolder = progressBarHandle.value;

        if (controlsAnim == null)
        {
            // Falls back to a scene object named Controls when no animator was assigned in the
            // inspector. That object must exist and carry an Animator.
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
        // Health is rounded for display, so 12.5 shows as 12 and 13.5 shows as 14, because
        // RoundToInt rounds halves to the even number.
        progressText.text = Mathf.RoundToInt(boss.health).ToString();
    }

    void UpdateProgressBar()
    {
        if (boss.health != progressBarHandle.value)
        {
            // The bar eases toward the health value rather than snapping to it. At 6 × deltaTime
            // per frame, a hit that drops health from 300 to 200 moves the bar to about 290 on the
            // next 60 fps frame.
            progressBarHandle.value = Mathf.Lerp(progressBarHandle.value, boss.health, 6 * Time.deltaTime);
        }
    }

    #region Start_Next_Wave
    public void StartBoss()
    {
        // Started by its string name, so StopCoroutine("StartGame") could stop it.
        StartCoroutine("StartGame");
        gameHasStarted = true;
        boss.StartBoss();
    }

    IEnumerator StartGame()
    {
        audioSource.PlayOneShot(newWaveSound);

        yield return new WaitForSeconds(5);

        controlsAnim.SetInteger("ActionNum", 1);
        FindObjectOfType<PlayerAttack>().canMove = true;
        // The bar animator goes to state 2 at the same moment the controls animator and player
        // movement are enabled.
        progressBarAnim.SetInteger("ActionNum", 2);
        yield return new WaitForSeconds(1);

        barValueHolder = boss.health;
        AstarPath.active.data.RemoveGraph(AstarPath.active.data.graphs[1]);
    }
    #endregion

    public void BossDefeated()
    {
        // Returns the bar animator to state 0 before the run settings change.
        progressBarAnim.SetInteger("ActionNum", 0);
        GameManager.instance.runSettings.levelNumber++;

        if (GameManager.instance.runSettings.currentRelics.Contains(8))
        {
            GameManager.instance.playerHealth.HealthChange(0, Mathf.RoundToInt(GameManager.instance.GetRelicValue(8)), 0);
            GameManager.instance.procketRelics.RelicProcked(8);
        }

        GameManager.instance.runSettings.bossTelegraphed = false;
        GameManager.instance.runSettings.treasureGolbinsSpawned = 0; //reset treasure goblin counter

        StartCoroutine(EndMusic());
    }

    IEnumerator EndMusic()
    {
        yield return new WaitForSeconds(3);
        // The music manager is called only after this 3 second delay.
        GameManager.instance.musicManager.StopMusic(4);
    }
}
