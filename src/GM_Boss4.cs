/*
 * Controls a boss fight against Boss4 and a second scripted mode chosen by saveLoad.tutorialNum.
 * When tutorialNum is 5, Start moves the player and spawns a gem. StartBoss then skips the fight
 * and runs StartGameFinalScene, which pans the camera to the boss, plays a boss animation, returns
 * the camera and shows the end credits. Otherwise the usual boss flow runs: a 5 second intro, then
 * player control, with the health text and slider updated each frame once gameHasStarted is set.
 * BossDefeated also shows the end credits as well as doing the level, relic and flag updates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class GM_Boss4 : MonoBehaviour
{
    public bool gameHasStarted;
    public Animator progressBar;
    public Slider progressBarHandle;
    public Text progressText;
    float barValueHolder;

    [SerializeField] Animator controlsAnim;
    [SerializeField] Boss4 boss;
    [SerializeField] GameObject gemPrefab;
    [SerializeField] PlayerAttack playerAttack;
    Stairs stairs;
    AudioSource audioSource;
    public AudioClip newWaveSound;
    public GameObject endCredits;

    private void Start()
    {
        stairs = FindObjectOfType<Stairs>();
        audioSource = GetComponent<AudioSource>();
        gameHasStarted = false;
        // The slider maximum comes from the boss's health here, and the value starts at 0 so the
        // bar fills once the fight starts.
        progressBarHandle.maxValue = boss.health;
        progressBarHandle.value = 0;
        barValueHolder = progressBarHandle.value;

        if (controlsAnim == null)
        {
            controlsAnim = GameObject.Find("Controls").GetComponent<Animator>();
        }

        // Uses the assigned playerAttack's animator instead of searching the scene, so that field
        // must be set in the inspector.
        playerAttack.myAnim.SetBool("IsLookingUp", true);

        GameManager.instance.musicManager.StopMusic(2);

        // The scripted case, where tutorialNum is 5: the player is placed 2 units below the origin
        // and a gem is spawned at (0, 0, -1).
        if (GameManager.instance.saveLoad.tutorialNum == 5)
        {
            playerAttack.transform.position = Vector3.down * 2f;
            Instantiate(gemPrefab, new Vector3(0f, 0f, -1f), Quaternion.identity);
        }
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
            // Closes 6 × deltaTime of the gap to the health value each frame. At 60 fps the bar
            // covers about 10% of the remaining distance per frame.
            progressBarHandle.value = Mathf.Lerp(progressBarHandle.value, boss.health, 6 * Time.deltaTime);
        }
    }

    #region Start_Next_Wave
    public void StartBoss()
    {
        // Set before the branch, so the health HUD also updates during the scripted scene.
        gameHasStarted = true;

        // Only the normal path calls boss.StartBoss. When tutorialNum is 5 the boss is never
        // started here, and only the scripted camera sequence runs.
        if (GameManager.instance.saveLoad.tutorialNum != 5)
        {
            boss.StartBoss();
            StartCoroutine("StartGame");
        }
        else
            StartCoroutine("StartGameFinalScene");
    }

    IEnumerator StartGame()
    {
        audioSource.PlayOneShot(newWaveSound);

        yield return new WaitForSeconds(5);

        controlsAnim.SetInteger("ActionNum", 1);
        FindObjectOfType<PlayerAttack>().canMove = true;
        progressBar.SetInteger("ActionNum", 2);
        yield return new WaitForSeconds(1);

        barValueHolder = boss.health;
        // Removing the graph at index 1 requires at least two graphs, and later graphs shift down
        // by one.
        AstarPath.active.data.RemoveGraph(AstarPath.active.data.graphs[1]);
    }

    IEnumerator StartGameFinalScene()
    {
        CameraController camera = FindObjectOfType<CameraController>();
        // The camera stays on the boss's newCamTarget for 2 seconds, covering the boss animation
        // change, before it returns to the player. The player is released half a second after
        // that.
        camera.target = boss.newCamTarget;

        yield return new WaitForSeconds(1);
        boss.myAnim.SetInteger("ActionNum", 2);

        yield return new WaitForSeconds(1);
        camera.target = playerAttack.gameObject;
        yield return new WaitForSeconds(0.5f);

        // Here the player is freed through the assigned playerAttack, while StartGame searches the
        // scene for a PlayerAttack.
        playerAttack.canMove = true;

        endCredits.SetActive(true);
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
        GameManager.instance.runSettings.treasureGolbinsSpawned = 0; //reset treasure goblin counter

        // Credits are shown in the same call that ends the fight, and the music call follows 3
        // seconds later through EndMusic.
        endCredits.SetActive(true);
        StartCoroutine(EndMusic());
    }

    IEnumerator EndMusic()
    {
        yield return new WaitForSeconds(3);
        GameManager.instance.musicManager.StopMusic(4);
    }
}
