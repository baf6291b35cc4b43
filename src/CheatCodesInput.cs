/*
 * Turns a text field into a debug cheat console. ActivateCheat reads the typed text and matches it
 * against the code list built in Start. An exact match passes the list index to CheatSuccesfull,
 * while the four relic codes go to GainRelic or AddNextRelic, which parse a three-character number
 * from the text. Every attempt plays a positive or negative one-shot sound. The effects write
 * directly into GameManager.instance state (run settings, save data, currency, camera mode), and
 * some load scenes or quit the application, so the list order and the switch case numbers must
 * stay in step.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class CheatCodesInput : MonoBehaviour {
    /// <summary>
    /// Codes in match order. A code's index here is the cheatID that CheatSuccesfull switches on,
    /// and ActivateCheat hard-wires indexes 14 to 17 to the relic codes, so a new code has to be
    /// appended at the end together with a matching case.
    /// </summary>
    private List<string> cheatCodes;
    public TMP_InputField inputField;
    public AudioSource audio;
    public AudioClip cheatCodeSoundPositive;
    public AudioClip cheatCodeSoundNegative;
    public bool isOnInputField;
    public RelicsContainer relicContainer;

    /// <summary>
    /// ActivateCheat indexes into this list, so calling it before Start has run would hit a null
    /// list.
    /// </summary>
    void Start() {
        gameObject.SetActive(true);
        //CodeAdder 
        cheatCodes = new List<string> {
            "delete",
            "gold",
            "outfit",
            "iwanttopublishthis",
            "yahooo",
            "godmode",
            "level1",
            "level2",
            "level3",
            "level4",
            "boss1",
            "boss2",
            "boss3",
            "boss4",
            "relic",
            "crelic",
            "nextrelic",
            "cnextrelic",
            "finalroom",
            "gainlevel",
            "camsize0",
            "camsize1",
            "camsize2",
            "camsize3",
            "camsize4",
            "clearprefs",
            "modifiers"
        };


    }

    /// <summary>
    /// Checks the text against each code in list order, and the first hit returns. Indexes 0–13 and
    /// 18 onward need an exact, case-sensitive match. Indexes 14–17 only need the text to contain
    /// the code and to be exactly three characters longer than it; the number itself is checked
    /// later by GainRelic or AddNextRelic. Running off the end of the list plays the negative
    /// sound.
    /// </summary>
    public void ActivateCheat() {
        string inputValue = inputField.text;

        for (int i = 0; i < cheatCodes.Count; i++) {
            // For indexes 14–17 this test is false, so control falls into the relic branches
            // below; for every other index those branches cannot match.
            if ((i <= 13|| i >= 18) && cheatCodes[i] == inputValue) {
                CheatSuccesfull(i);
                return;
            }
            else if (i == 14 && inputValue.Contains(cheatCodes[i]) && inputValue.Length == 8) {
                GainRelic(false);
                return;
            }
            else if (i == 15 && inputValue.Contains(cheatCodes[i]) && inputValue.Length == 9) {
                GainRelic(true);
                return;
            }
            else if (i == 16 && inputValue.Contains(cheatCodes[i]) && inputValue.Length == 12) {
                AddNextRelic(false);
                return;
            }
            else if (i == 17 && inputValue.Contains(cheatCodes[i]) && inputValue.Length == 13) {
                AddNextRelic(true);
                return;
            }
        }

        audio.PlayOneShot(cheatCodeSoundNegative);
    }

    /// <summary>
    /// Queues a relic ID in nextRelicCheat instead of granting it now, although for cursed input
    /// the isRelicCursed flag is set immediately. Malformed text, an out-of-range number or a
    /// refused cursed relic all end in the negative sound.
    /// </summary>
    private void AddNextRelic(bool isCursed) {
        // Splits the text into keyword and number, skipping the leading c when cursed:
        // "cnextrelic007" gives "nextrelic" and "007".
        string[] textPart = new string[2];
        if (!isCursed) {
            textPart[0] = inputField.text.Substring(0, 9);
            textPart[1] = inputField.text.Substring(9);
        }
        else {
            textPart[0] = inputField.text.Substring(1, 9);
            textPart[1] = inputField.text.Substring(10);
        }

        // The number part must parse with int.TryParse, so "007" becomes relic 7.
        if (textPart[0] == "nextrelic" && textPart[1].Length == 3 && int.TryParse(textPart[1], out _)) {
            int relicNum = int.Parse(textPart[1]);
            // Only IDs below relicSprites.Length - 1 pass; with 10 sprites, IDs 0 to 8 are
            // accepted.
            if (relicNum < GameManager.instance.relicSprites.Length - 1) {
                // Relics whose relicCursedValues entry is -100 cannot be taken cursed. The check
                // comes before any state is written, so a refusal leaves the run unchanged.
                if (isCursed && GameManager.instance.relicCursedValues[relicNum] == -100) {
                    audio.PlayOneShot(cheatCodeSoundNegative);
                    return;
                }
                GameManager.instance.nextRelicCheat = relicNum;
                if (isCursed) {
                    GameManager.instance.runSettings.isRelicCursed[relicNum] = true;
                }
                Debug.Log("CHEAT Add next relic: " + textPart[1] + "   is it cursed: " + isCursed);
                audio.PlayOneShot(cheatCodeSoundPositive);
                return;
            }
        }

        audio.PlayOneShot(cheatCodeSoundNegative);
    }

    /// <summary>
    /// Grants a relic immediately. It refuses IDs at or above relicSprites.Length and IDs already
    /// in currentRelics. Otherwise it adds the relic, marks it cursed if asked, runs GameManager's
    /// pickup handling and refreshes relicContainer.
    /// </summary>
    private void GainRelic(bool isCursed) {
        // "relic042" splits into "relic" and "042"; for "crelic042" both offsets shift by one to
        // skip the c.
        string[] textPart = new string[2];
        if (!isCursed) {
            textPart[0] = inputField.text.Substring(0, 5);
            textPart[1] = inputField.text.Substring(5);
        }
        else {
            textPart[0] = inputField.text.Substring(1, 5);
            textPart[1] = inputField.text.Substring(6);
        }

        if (textPart[0] == "relic" && textPart[1].Length == 3 && int.TryParse(textPart[1], out _)) {
            int relicNum = int.Parse(textPart[1]);
            // Owned relics are refused here, so entering the same code a second time plays the
            // negative sound.
            if (relicNum < GameManager.instance.relicSprites.Length && !GameManager.instance.runSettings.currentRelics.Contains(relicNum)) {
                if (isCursed && GameManager.instance.relicCursedValues[relicNum] == -100) {
                    audio.PlayOneShot(cheatCodeSoundNegative);
                    return;
                }
                // The relic is added and its cursed flag is set before OnPickUpRelics runs, so
                // that call already sees both.
                GameManager.instance.runSettings.currentRelics.Add(relicNum);
                if (isCursed) {
                    GameManager.instance.runSettings.isRelicCursed[relicNum] = true;
                }
                GameManager.instance.OnPickUpRelics(relicNum);
                Debug.Log("CHEAT Gain relic: " + textPart[1] + "   is it cursed: " + isCursed);
                audio.PlayOneShot(cheatCodeSoundPositive);
                relicContainer.SetRelics();
                return;
            }
        }

        audio.PlayOneShot(cheatCodeSoundNegative);
    }

    /// <summary>
    /// Applies the effect for a list index from ActivateCheat, which never sends 14–17 here. The
    /// positive sound plays first, even for codes that then quit or load a scene.
    /// </summary>
    private void CheatSuccesfull(int cheatID) {
        audio.PlayOneShot(cheatCodeSoundPositive);

        switch (cheatID) {
            case 0: {
                    //delete
                    GameManager.instance.saveLoad.DeleteSave();
                    Application.Quit();
                    break;
                }
            case 1: {
                    //gold
                    GameManager.instance.currency.AddCurrency(100, 1);
                    break;
                }
            case 2: {
                    //outfit
                    GameManager.instance.saveLoad.outfitKills[GameManager.instance.runSettings.selectedOutfitNum] += 100;
                    break;
                }
            case 3: {
                    //iwanttopublishthis
                    GameManager.instance.saveLoad.outfitKills[0] = 3000;
                    GameManager.instance.saveLoad.unlockedOutfits[1] = true;
                    GameManager.instance.saveLoad.outfitKills[1] = 3000;
                    GameManager.instance.saveLoad.unlockedOutfits[2] = true;
                    GameManager.instance.saveLoad.outfitKills[2] = 3000;
                    GameManager.instance.saveLoad.unlockedGems[0] = 1;
                    GameManager.instance.saveLoad.unlockedGems[1] = 1;
                    GameManager.instance.saveLoad.unlockedGems[2] = 1;
                    GameManager.instance.saveLoad.unlockedGems[3] = 1;
                    GameManager.instance.saveLoad.unlockedRoomTypes[3] = 1;
                    GameManager.instance.saveLoad.unlockedRoomTypes[4] = 1;
                    GameManager.instance.saveLoad.unlockedRoomTypes[5] = 1;
                    GameManager.instance.saveLoad.unlockedRoomTypes[6] = 1;
                    GameManager.instance.saveLoad.unlockedRoomTypes[7] = 1;
                    // Time.timeScale is global and carries over across scene loads, so it is reset
                    // to 1 before the load.
                    Time.timeScale = 1;
                    GameManager.instance.LoadLevel("WelcomeScreen");
                    break;
                }
            case 4: {
                    //yahooo
                    GameManager.instance.playerHealth.HealthChange(10);
                    GameManager.instance.playerAttack.ChangeEnergyAmount(100);
                    break;
                }
            case 5: {
                    //godmode
                    if (GameManager.instance.runSettings.extraLives > 100) {
                        GameManager.instance.runSettings.extraLives = 0;
                    }
                    else {
                        GameManager.instance.runSettings.extraLives = 10000;
                    }
                    break;
                }
            case 6: {
                    //level1
                    GameManager.instance.runSettings.levelNumber = 1;
                    GameManager.instance.runSettings.dungeonLevels.Clear();
                    GameManager.instance.LoadLevel("LevelSelect");
                    GameManager.instance.pauseMenu.ClosePauseMenu();
                    GameManager.instance.pauseMenu.UnpauseFinal();
                    break;
                }
            case 7: {
                    //level2
                    GameManager.instance.runSettings.levelNumber = 2;
                    GameManager.instance.runSettings.dungeonLevels.Clear();
                    GameManager.instance.LoadLevel("LevelSelect");
                    GameManager.instance.pauseMenu.ClosePauseMenu();
                    GameManager.instance.pauseMenu.UnpauseFinal();
                    break;
                }
            case 8: {
                    //level3
                    GameManager.instance.runSettings.levelNumber = 3;
                    GameManager.instance.runSettings.dungeonLevels.Clear();
                    GameManager.instance.LoadLevel("LevelSelect");
                    GameManager.instance.pauseMenu.ClosePauseMenu();
                    GameManager.instance.pauseMenu.UnpauseFinal();
                    break;
                }
            case 9: {
                    //level4
                    GameManager.instance.runSettings.levelNumber = 4;
                    GameManager.instance.runSettings.dungeonLevels.Clear();
                    GameManager.instance.LoadLevel("LevelSelect");
                    GameManager.instance.pauseMenu.ClosePauseMenu();
                    GameManager.instance.pauseMenu.UnpauseFinal();
                    break;
                }
            case 10: {
                    //boss1
                    for (int i = 0; i < GameManager.instance.runSettings.dungeonLevels.Count; i++) {
                        if (GameManager.instance.runSettings.dungeonLevels[i][6] == 1) {
                            GameManager.instance.runSettings.dungeonLevels[i][6] = 0;
                        }
                    }
                    GameManager.instance.runSettings.dungeonLevels[GameManager.instance.runSettings.dungeonLevels.Count - 1][6] = 1;
                    GameManager.instance.runSettings.levelNumber = 1;
                    GameManager.instance.LoadLevel("GM_Boss1");
                    GameManager.instance.pauseMenu.ClosePauseMenu();
                    GameManager.instance.pauseMenu.UnpauseFinal();
                    break;
                }
            case 11: {
                    //boss2
                    for (int i = 0; i < GameManager.instance.runSettings.dungeonLevels.Count; i++) {
                        if (GameManager.instance.runSettings.dungeonLevels[i][6] == 1) {
                            GameManager.instance.runSettings.dungeonLevels[i][6] = 0;
                        }
                    }
                    GameManager.instance.runSettings.dungeonLevels[GameManager.instance.runSettings.dungeonLevels.Count - 1][6] = 1;
                    GameManager.instance.runSettings.levelNumber = 2;
                    GameManager.instance.LoadLevel("GM_Boss2");
                    GameManager.instance.pauseMenu.ClosePauseMenu();
                    GameManager.instance.pauseMenu.UnpauseFinal();
                    break;
                }
            case 12: {
                    //boss3
                    for (int i = 0; i < GameManager.instance.runSettings.dungeonLevels.Count; i++) {
                        if (GameManager.instance.runSettings.dungeonLevels[i][6] == 1) {
                            GameManager.instance.runSettings.dungeonLevels[i][6] = 0;
                        }
                    }
                    GameManager.instance.runSettings.dungeonLevels[GameManager.instance.runSettings.dungeonLevels.Count - 1][6] = 1;
                    GameManager.instance.runSettings.levelNumber = 3;
                    GameManager.instance.LoadLevel("GM_Boss3");
                    GameManager.instance.pauseMenu.ClosePauseMenu();
                    GameManager.instance.pauseMenu.UnpauseFinal();
                    break;
                }
            case 13: {
                    //boss4
                    for (int i = 0; i < GameManager.instance.runSettings.dungeonLevels.Count; i++) {
                        if (GameManager.instance.runSettings.dungeonLevels[i][6] == 1) {
                            GameManager.instance.runSettings.dungeonLevels[i][6] = 0;
                        }
                    }
                    GameManager.instance.runSettings.dungeonLevels[GameManager.instance.runSettings.dungeonLevels.Count - 1][6] = 1;
                    GameManager.instance.runSettings.levelNumber = 4;
                    GameManager.instance.LoadLevel("GM_Boss4");
                    GameManager.instance.pauseMenu.ClosePauseMenu();
                    GameManager.instance.pauseMenu.UnpauseFinal();
                    break;
                }
            case 18: {
                    //finalRoom
                    GameManager.instance.runSettings.dungeonLevels[GameManager.instance.runSettings.dungeonLevels.Count - 5][6] = 1;
                    break;
                }
            case 19: {
                    //gainlevel
                    if (GameManager.instance.playerLevelManager && GameManager.instance.runSettings.currentPlayerLevel < GameManager.instance.runSettings.playerMaxLevel) {
                        // Gives just enough XP to fill the level, plus 10: with maxXpForLevel 100
                        // and currentXp 35, XpAmount is 75.
                        float XpAmount = GameManager.instance.playerLevelManager.maxXpForLevel - GameManager.instance.runSettings.currentXp + 10;
                        GameManager.instance.playerLevelManager.GainXP(XpAmount);
                    }
                    break;
                }
            case 20: {
                    //camsize
                    GameManager.instance.camSizeMode = 0;
                    FindObjectOfType<CameraController>().UpdateCamMode();
                    break;
                }
            case 21: {
                    //camsize
                    GameManager.instance.camSizeMode = 1;
                    FindObjectOfType<CameraController>().UpdateCamMode();
                    break;
                }
            case 22: {
                    //camsize
                    GameManager.instance.camSizeMode = 2;
                    FindObjectOfType<CameraController>().UpdateCamMode();
                    break;
                }
            case 23: {
                    //camsize
                    GameManager.instance.camSizeMode = 3;
                    FindObjectOfType<CameraController>().UpdateCamMode();
                    break;
                }
            case 24: {
                    //camsize
                    GameManager.instance.camSizeMode = 4;
                    FindObjectOfType<CameraController>().UpdateCamMode();
                    break;
                }
            case 25: {
                    // Erases every PlayerPrefs key, including the UnitySelectMonitor choice stored
                    // by DisplayDropdown.
                    PlayerPrefs.DeleteAll();
                    break;
                }
            case 26: {
                    // Sets the save's unlockedRelics entry to 1 for each ID in modifierRelics.
                    for (int i = 0; i < GameManager.instance.modifierRelics.Length; i++) {
                        GameManager.instance.saveLoad.unlockedRelics[GameManager.instance.modifierRelics[i]] = 1;
                    }
                    break;
                }
        }
    }
}
