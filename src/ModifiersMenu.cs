/*
 * Run-modifier menu that builds a toggle for each positive and negative modifier ID, lets the
 * player switch unlocked ones on or off in the save data, and shows the summed difficulty score.
 * Modifier IDs index unlockedRelics, relicSprites, enabledModifiers and modifierDifficultyScores.
 * Each toggle's itemPosId is its index in both modifierToggles and itemDescriptions, positive
 * modifiers first. Start builds the descriptions, toggles and score and opens the gamepad cursor.
 * FinishModifierMenu closes the cursor, copies the score into the run settings and tells the
 * locker room the menu is closed.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Assets.SimpleLocalization;

public class ModifiersMenu : MonoBehaviour
{
    public ModifierToggle togglePrefab;
    public GameObject positiveModifierContainer;
    public GameObject negativeModifierContainer;

    /// <summary>
    /// Display order of the positive modifiers; their itemPosIds are 0 to 7.
    /// </summary>
    private int[] positiveModifiersOrder = new int[] {
        248,
        249,
        250,
        251,
        252,
        253,
        254,
        255
        };
    /// <summary>
    /// Display order of the negative modifiers; their itemPosIds follow the positive ones, 8 to 19.
    /// </summary>
    private int[] negativeModifiersOrder = new int[] {
        239,
        244,
        240,
        257,
        241,
        227,
        242,
        243,
        256,
        245,
        246,
        247
        };

    private bool modifierMenuEnded = false;

    private List<int> enabledModifiers = new List<int>();

    [Header("INFO TEXT CLOUD")]
    public GameObject infoTextCloud;
    public TextMeshProUGUI infoText;

    [Header("DIFFICULTY SCORE")]
    public TextMeshProUGUI currentDifScore;
    public TextMeshProUGUI difHighScore;

    public List<ModifierToggle> modifierToggles = new List<ModifierToggle>();
    /// <summary>
    /// Tooltip text for each itemPosId, filled by CreateAllModifiers.
    /// </summary>
    private string[] itemDescriptions = new string[]{};

    private string lockedNegativeDescription;
    private string lockedPositiveDescription;

    public new AudioSource audio;
    public AudioClip positiveAudio, negativeAudio;
    
    public LockerRoom lockerRoom;

    void Start()
    {
        int addition = 0;
        int counter = 0;
        int step = 20;
        // Every second unlocked negative modifier adds step, which grows by 10 each time, so 5
        // unlocked give 20 + 30 = 50. That number goes into the locked negative description.
        for(int i = 0; i < this.negativeModifiersOrder.Length; i++)
        {
            if(GameManager.instance.saveLoad.unlockedRelics[this.negativeModifiersOrder[i]] > 0)
            {
                counter++;
                if(counter % 2 == 0)
                {
                    addition += step;
                    step += 10;
                }
            }
        }
        lockedNegativeDescription = LocalizationManager.Localize("Additional.LockedNegativeModifierDescription");
        lockedNegativeDescription = lockedNegativeDescription.Replace("[[num]]", addition.ToString());

        lockedPositiveDescription = "<color=#9EF05B>" + LocalizationManager.Localize("Additional.LockedPositiveModifierDescription") + "</color>";

        string difScore = LocalizationManager.Localize("Additional.DifficultyHighscore");
        int bestScore = GameManager.instance.saveLoad.highestBeatenDifficulty;
        // A best score of −10000 or lower counts as none and shows as "/".
        difScore = difScore.Replace("[[num]]", bestScore > -10000 ? bestScore.ToString() : "/");
        difHighScore.text = difScore;

        this.CreateAllModifiers();
        UpdateCurrentScore();

        // Paired with OpenGamepadCursor(false, 8) in FinishModifierMenu.
        GameManager.instance.pauseMenu.OpenGamepadCursor(true, 8);
    }

    void CreateAllModifiers()
    {
        this.itemDescriptions = new string[this.positiveModifiersOrder.Length + this.negativeModifiersOrder.Length];
        // Destroy takes effect at the end of the frame, so the old children still exist while the
        // new toggles are added.
        foreach(Transform child in this.positiveModifierContainer.transform)
        {
            Destroy(child.gameObject);
        }
        foreach(Transform child in this.negativeModifierContainer.transform)
        {
            Destroy(child.gameObject);
        }
        for (int i = 0; i < positiveModifiersOrder.Length; i++)
        {
            ModifierToggle toggle = Instantiate(this.togglePrefab, this.positiveModifierContainer.transform);
            // Appended in the same order as itemPosId, which keeps the list index and itemPosId
            // equal.
            this.modifierToggles.Add(toggle);
            toggle.menu = this;
            toggle.modifierID = this.positiveModifiersOrder[i];
            toggle.itemPosId = i;
            toggle.UpdateImagesAndText(GameManager.instance.relicSprites[this.positiveModifiersOrder[i]], GameManager.instance.modifierDifficultyScores[this.positiveModifiersOrder[i]], GameManager.instance.saveLoad.unlockedRelics[this.positiveModifiersOrder[i]] > 0, GameManager.instance.saveLoad.enabledModifiers[this.positiveModifiersOrder[i]]);

            if(GameManager.instance.saveLoad.unlockedRelics[this.positiveModifiersOrder[i]] > 0)
            {
                string[] desc = GameManager.instance.GetRelicTexts(this.positiveModifiersOrder[i]);

                // Unlocked entries show the relic name in green above its description; locked ones
                // share the locked text.
                this.itemDescriptions[i] = "<color=#9EF05B>" + desc[0]
                + "</color>" + "\n" + desc[1];
            }
            else
            {
                this.itemDescriptions[i] = this.lockedPositiveDescription;
            }
        }
        for (int i = 0; i < this.negativeModifiersOrder.Length; i++)
        {
            ModifierToggle toggle = Instantiate(this.togglePrefab, this.negativeModifierContainer.transform);
            this.modifierToggles.Add(toggle);
            toggle.menu = this;
            toggle.modifierID = this.negativeModifiersOrder[i];
            // Offset by the positive count so the indices continue after the positive toggles.
            toggle.itemPosId = i + this.positiveModifiersOrder.Length;
            toggle.UpdateImagesAndText(GameManager.instance.relicSprites[this.negativeModifiersOrder[i]], GameManager.instance.modifierDifficultyScores[this.negativeModifiersOrder[i]], GameManager.instance.saveLoad.unlockedRelics[this.negativeModifiersOrder[i]] > 0, GameManager.instance.saveLoad.enabledModifiers[this.negativeModifiersOrder[i]]);

            if(GameManager.instance.saveLoad.unlockedRelics[this.negativeModifiersOrder[i]] > 0)
            {
                string[] desc = GameManager.instance.GetRelicTexts(this.negativeModifiersOrder[i]);

                this.itemDescriptions[i + this.positiveModifiersOrder.Length] = "<color=#9EF05B>" + desc[0]
                + "</color>" + "\n" + desc[1];
            }
            else
            {
                this.itemDescriptions[i + this.positiveModifiersOrder.Length] = this.lockedNegativeDescription;
            }
        }
    }

    public void TogglePointerEnter(Transform transform, int itemPosId)
    {
        this.infoTextCloud.SetActive(true);
        // The cloud moves to the hovered toggle and shows that entry's text.
        this.infoTextCloud.transform.position = transform.position;
        this.infoText.text = this.itemDescriptions[itemPosId];
    }

    public void TogglePointerExit()
    {
        this.infoTextCloud.SetActive(false);
    }

    public void ItemSelected(int itemPosId)
    {
        if(this.modifierMenuEnded)
        {
            return;
        }
    }

    public void TogglePointerClick(int modifierId, int itemPosId)
    {
        // Locked modifiers only play the negative sound, with the pitch varied by up to 10% either
        // way.
        if(GameManager.instance.saveLoad.unlockedRelics[modifierId] < 1)
        {
            this.audio.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
            this.audio.PlayOneShot(this.negativeAudio);
            return;
        }

        this.audio.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        this.audio.PlayOneShot(this.positiveAudio);

        // Flips the saved flag, then redraws only this toggle and the total.
        if(GameManager.instance.saveLoad.enabledModifiers[modifierId])
        {
            GameManager.instance.saveLoad.enabledModifiers[modifierId] = false;
        }
        else
        {
            GameManager.instance.saveLoad.enabledModifiers[modifierId] = true;
        }
        this.modifierToggles[itemPosId].UpdateImagesAndText(null, -10000, true, GameManager.instance.saveLoad.enabledModifiers[modifierId]);
        UpdateCurrentScore();
    }

    /// <summary>
    /// Last computed total, read by FinishModifierMenu.
    /// </summary>
    int score;
    void UpdateCurrentScore()
    {
        GameManager.instance.runSettings.anyPositiveModifierEnabled = false;
        this.score = 0;

        // Scans every modifier slot, not just the ones in this menu; enabled but locked slots are
        // switched off here instead of counted.
        for(int i = 0; i < GameManager.instance.saveLoad.enabledModifiers.Length; i++)
        {
            if(GameManager.instance.saveLoad.enabledModifiers[i])
            {
                if(GameManager.instance.saveLoad.unlockedRelics[i] < 1)
                {
                    GameManager.instance.saveLoad.enabledModifiers[i] = false;
                }
                else
                {
                    this.score += GameManager.instance.modifierDifficultyScores[i];
                    // A negative difficulty score marks a positive modifier: enabled scores of
                    // +20, +30 and −10 give 40 and set anyPositiveModifierEnabled.
                    if(GameManager.instance.modifierDifficultyScores[i] < 0)
                    {
                        GameManager.instance.runSettings.anyPositiveModifierEnabled = true;
                    }
                }
            }
        }
        string difScore = LocalizationManager.Localize("Additional.DifficultyScore");
        difScore = difScore.Replace("[[num]]", this.score.ToString());
        this.currentDifScore.text = difScore;
    }

    bool isFinished = false;
    public void FinishModifierMenu()
    {
        // Guarded so that repeated calls commit only once.
        if(this.isFinished)
            return;
        isFinished = true;
        GameManager.instance.pauseMenu.OpenGamepadCursor(false, 8);
        // The run takes the score from the last UpdateCurrentScore.
        GameManager.instance.runSettings.currentDifficultyScore = this.score;
        lockerRoom.modifierMenuOpened = false;
    }
}
