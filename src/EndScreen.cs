/*
 * Fills in and shows the end-of-run screen with kills, rooms cleared and coins earned, switches
 * the music snapshot and hands the gamepad cursor to the menu. On a victory it also hides quick
 * restart, clears the saved run, swaps in the victory header, records the best beaten difficulty
 * and unlocks difficulty achievements on the Steam build. The save is written after all of this,
 * so those changes are kept. GlobalDeath stores whether the player chose a quick restart on the
 * game manager and then calls CheckForNewThings.
 */
using Assets.SimpleLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EndScreen : MonoBehaviour
{
    [Header("UI")]
    public TextMeshProUGUI enemiesKilledText;
    public TextMeshProUGUI roomsClearedText;
    public TextMeshProUGUI coinText;
    [Space(10)]
    public Image headerImage;
    public TextMeshProUGUI headerText;
    public Sprite victoryHeaderSprite;
    Animator myAnim;
    public bool isVictory;
    public int healedFor;
    public GameObject exclusiveBuildObject;
    [Space(10)]
    [Header("Exit Buttons")]
    public GameObject quickRestartButton;
    public GameObject homeScreenButton;

    public void OpenEndScreen()
    {
        GameManager.instance.GetComponent<MusicManager>().ChangeSnapShot(3, 1);
        myAnim = GetComponent<Animator>();
        enemiesKilledText.text = GameManager.instance.runSettings.enemiesKilledThisRound.ToString();
        roomsClearedText.text = GameManager.instance.runSettings.roomsClearedThisRun.ToString();
        if (GameManager.instance.pauseMenu)
        {
            GameManager.instance.pauseMenu.fastUnpause = true;
        }
        coinText.text = GameManager.instance.currency.coinsThisRound.ToString();
        myAnim.SetInteger("ActionNum", 1);
        // With relic 176, the current coin total is stored in the save data.
        if (GameManager.instance.runSettings.currentRelics.Contains(176))
        {
            GameManager.instance.saveLoad.prevCoinCount = GameManager.instance.runSettings.coins;
        }
        GameManager.instance.pauseMenu.OpenGamepadCursor(true, 2);
        if (headerText)
        {
            // The defeat text is the default, and a victory overwrites it below.
            headerText.text = LocalizationManager.Localize("Menu.EndScreenDefeat");
        }
        if (GameManager.instance.isVictory)
        {
			if (quickRestartButton)
			{
				quickRestartButton.SetActive(false);
			}
            // A won run can no longer be resumed.
            GameManager.instance.saveLoad.hasSavedRun = false;
            headerImage.sprite = victoryHeaderSprite;
            headerText.text = LocalizationManager.Localize("Menu.EndScreenVictory");
            if (GameManager.instance.isExclusiveBuild)
            {
                exclusiveBuildObject.SetActive(true);

            }
            // Keeps the maximum, so an easier win does not lower the record.
            GameManager.instance.saveLoad.highestBeatenDifficulty = Mathf.Max(GameManager.instance.saveLoad.highestBeatenDifficulty, GameManager.instance.runSettings.currentDifficultyScore);

            if (GameManager.instance.isSteamBuild)
            {
                // The thresholds stack, so a record of 95 unlocks the 20, 50 and 90 achievements
                // in one pass.
                if (GameManager.instance.saveLoad.highestBeatenDifficulty >= 20)
                {
                    GameManager.instance.steamIntegration.UnlockAchievement("ACH_BeatDifficulty20");
                }
                if (GameManager.instance.saveLoad.highestBeatenDifficulty >= 50)
                {
                    GameManager.instance.steamIntegration.UnlockAchievement("ACH_BeatDifficulty50");
                }
                if (GameManager.instance.saveLoad.highestBeatenDifficulty >= 90)
                {
                    GameManager.instance.steamIntegration.UnlockAchievement("ACH_BeatDifficulty90");
                }
                if (GameManager.instance.saveLoad.highestBeatenDifficulty >= 140)
                {
                    GameManager.instance.steamIntegration.UnlockAchievement("ACH_BeatDifficulty140");
                }
                if (GameManager.instance.saveLoad.highestBeatenDifficulty >= 200)
                {
                    GameManager.instance.steamIntegration.UnlockAchievement("ACH_BeatDifficulty200");
                }
                if (GameManager.instance.saveLoad.highestBeatenDifficulty >= 300)
                {
                    GameManager.instance.steamIntegration.UnlockAchievement("ACH_BeatDifficulty300");
                }
                // This one reads the current run's score rather than the record.
                if (GameManager.instance.runSettings.currentDifficultyScore <= -400)
                {
                    GameManager.instance.steamIntegration.UnlockAchievement("ACH_HappyHour");
                }
            }

            
        }
        // Saving after the victory branch keeps the cleared saved run and the new record.
        GameManager.instance.saveLoad.Save();

        if (GameManager.instance.isSteamBuild)
        {
            // These unlock on any finished run, whether won or lost.
            GameManager.instance.steamIntegration.UnlockAchievement("ACH_FirstGame");
            GameManager.instance.steamIntegration.UnlockAchievement("ACH_FinishTutorial");
        }
    }
    public void GlobalDeath(bool quickRestart)
    {
        GameManager.instance.quickRestart = quickRestart;
        GameManager.instance.CheckForNewThings();

    }
}
