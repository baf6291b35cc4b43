/*
 * Runs a room where three chests each offer a relic and the player keeps one. Start chooses a
 * treasure mode and a rarity bias from GameManager state. SetRelicsToChests then filters the
 * unlocked relics into rarity buckets, draws one relic per chest, rolls curses and fills in
 * sprites and texts, and StartEnum animates the chests and enables input. Update moves the outline
 * and turns stick and button input into selection changes and button submits. ConfirmSelection
 * either opens a chat vote, whose timer calls it again, or adds the chosen relic and starts
 * LoadNextRoom, which picks the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using Facepunch.Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using Assets.SimpleLocalization;

public class TreasureRoom : MonoBehaviour
{
    public Animator arrowsAnim;
    public Animator nameDescriptionAnim;
    /// <summary>
    /// The camera starts following this object 0.4 seconds into StartEnum.
    /// </summary>
    public GameObject cameraTarget;
    public CameraController cameraController;
    public SpriteRenderer relicOutline;

    /// <summary>
    /// Chest index from -1 (left) to 1 (right), or -1 to 0 in outfit treasure. Every per-chest
    /// array is read at currentSelection + 1.
    /// </summary>
    public int currentSelection;
    /// <summary>
    /// Stays false until StartEnum finishes the chest intro, so Update ignores navigation and
    /// confirm input while the chests are still appearing.
    /// </summary>
    bool controlsEnabled;

    int[] unlockedRelicIDs;
    int[] relicSelectionIDs;

    public Button buttonLeft;
    public Button buttonRight;
    public Button buttonSelect;

    SaveLoad saveLoad;

    public TextMeshProUGUI relicName;
    public TextMeshProUGUI relicDescription;

    /// <summary>
    /// Texts for the left, middle and right offered relic as returned by GetRelicTexts: [0] is the
    /// name, [1] the description and [2] the rarity string used for bucketing.
    /// </summary>
    [TextArea(5, 10)]
    public string[] relic1;
    public string[] relic2;
    public string[] relic3;

    public SpriteRenderer[] relicSprites;
    public Color[] rarityColors;

    public Animator[] chestAnimators;
    public ParticleSystem[] particels;

    public Material[] chestMaterials;

    /// <summary>
    /// Rarity per chest, from 0 (common) to 3 (epic), used to index rarityColors for the outline. A
    /// slot filled with 238 or 0 belongs to no bucket and keeps its previous value, which is 0 in a
    /// fresh room.
    /// </summary>
    int[] rarity = new int[3];

    /// <summary>
    /// Shifts the upper end of the random range for rarity rolls in SetRelicsToChests. Start sets
    /// it from dungeon progression.
    /// </summary>
    public float addedChance;

    public bool isOutfitTreasure;
    public bool isGemTreasure;

    public GameObject levelUpHeader;

    /// <summary>
    /// The three offered relic IDs, in chest order from left to right.
    /// </summary>
    List<int> availableRelics = new List<int>();
    /// <summary>
    /// Candidate pool after unlocked relics are filtered for the current treasure type. It is later
    /// split into the four rarity lists below.
    /// </summary>
    List<int> availableRelicsNow = new List<int>();
    /// <summary>
    /// Rarity buckets. A relic is removed from its bucket once offered, so no relic appears in two
    /// chests.
    /// </summary>
    List<int> commonRelics = new List<int>();
    List<int> uncommonRelics = new List<int>();
    List<int> rareRelics = new List<int>();
    List<int> epicRelics = new List<int>();

    /// <summary>
    /// Set when a cursed relic is kept, which makes LoadNextRoom wait 3 seconds instead of 1.
    /// </summary>
    bool pickedUpCurse;

    [Header("TWITCH STUFF")]
    public RelicInfoTextCloud[] infoTextClouds;
    public bool twitchIntegrationEnabled;
    public TextMeshProUGUI confirmButtonText;
    public Image twitchIcon;
    public TextMeshProUGUI twitchTimerText;

    PlayerInput playerInput;
    /// <summary>
    /// Latch so that a held stick steps the selection only once. It clears only when the Navigate
    /// value is exactly zero.
    /// </summary>
    bool isPressed;

    /// <summary>
    /// Highest vote count seen so far. A chest takes the lead only by passing it, so a tie leaves
    /// the earlier leader selected.
    /// </summary>
    int highestCount;
    /// <summary>
    /// Set by ChatPickingTimer so that the second ConfirmSelection after the vote picks a relic
    /// instead of opening another vote.
    /// </summary>
    bool chatPickingInitiated;

    /// <summary>
    /// Stops ConfirmSelection from running twice. It is reset by ChatPickingTimer and by the lucky
    /// clover loop.
    /// </summary>
    bool isSelected;

    /// <summary>
    /// Set once the clover path takes all three chests. It stops the clover branch from recursing
    /// and leaves the other chests' curses in place.
    /// </summary>
    bool luckyCloverPickedUp;

    /// <summary>
    /// Order matters here: isGemTreasure and addedChance must be set before SetRelicsToChests rolls
    /// the relics, and the intro coroutine starts only after the chests are filled.
    /// </summary>
    void Start()
    {
        Debug.Log("Start Treasure Room");
        saveLoad = GameManager.instance.saveLoad;
        playerInput = GameManager.instance.playerInput;
        unlockedRelicIDs = GameManager.instance.GetUnlockedRelicIDs();

        // The gem flag is consumed here, so only the room loaded right after LoadNextRoom set it
        // becomes a gem treasure.
        if (GameManager.instance.nextTreasureIsGem)
        {
            isGemTreasure = true;
            levelUpHeader.SetActive(false);
            GameManager.instance.nextTreasureIsGem = false;
        }
        else
            isGemTreasure = false;

        //Disallow player to move
        GameObject.FindObjectOfType<PlayerAttack>().canMove = false;

        twitchIcon.gameObject.SetActive(false);

        //Move chests to the side if able
        if (GameManager.instance.twitch.hasConnected && GameManager.instance.twitch.chatPicksRelics)
        {
            twitchIntegrationEnabled = true;
            // Votes restart at three zero slots, one per chest, and the record of which viewers
            // already voted is cleared.
            GameManager.instance.twitchRelicVotes = new int[3];
            GameManager.instance.twitch.alreadyVotedForItem.Clear();
            for (int i = 0; i < chestAnimators.Length; i++)
            {
                // Spreading the chests by 1.5 on x matches the 1.5 factor Update applies to the
                // outline target, so the outline still lands on each chest.
                chestAnimators[i].transform.position = new Vector3(chestAnimators[i].transform.position.x * 1.5f, chestAnimators[i].transform.position.y, chestAnimators[i].transform.position.z);
            }
            if (isOutfitTreasure && !isGemTreasure)
                cameraTarget.transform.position = (Vector3.up * 8.5f);
        }

        // Progression above 0.75 gives -0.5, so rolls come from [0, 0.5] and the thresholds at 0.1
        // and 0.25 are hit twice as often. At 0.3 or below, the field keeps whatever value it
        // already holds.
        if (GameManager.instance.GetDungeonProgression() > 0.75f)
        {
            addedChance = -0.5f;
        }
        else if (GameManager.instance.GetDungeonProgression() > 0.5f)
        {
            addedChance = 0;
        }
        else if (GameManager.instance.GetDungeonProgression() > 0.3f)
        {
            addedChance = 0.2f;
        }
        // Owning relic 152 shrinks the range by a fifth of its size. Starting from -0.5,
        // addedChance becomes -0.5 - 0.5 * 0.2 = -0.6, so rolls fall in [0, 0.4].
        if (GameManager.instance.runSettings.currentRelics.Contains(152))
            addedChance -= ((1 + addedChance) * 0.2f);

        if (isOutfitTreasure && !isGemTreasure)
        {
            GameManager.instance.runSettings.nextLevelReady = false;
            GameManager.instance.playerLevelManager.GainXP(0);

            // Outfit chests are drawn with the material of the currently selected outfit.
            for (int i = 0; i < chestAnimators.Length; i++)
            {
                chestAnimators[i].GetComponent<SpriteRenderer>().material = chestMaterials[GameManager.instance.runSettings.selectedOutfitNum];
            }
        }
        SetRelicsToChests();
        StartCoroutine(StartEnum());
        GameObject.FindObjectOfType<PlayerMovement>().GetComponent<Animator>().SetBool("IsLookingUp", true);
        // Relic 71 adds its relic value, rounded, as currency each time a treasure room starts,
        // and reports the proc.
        if (GameManager.instance.runSettings.currentRelics.Contains(71))
        {
            GameManager.instance.currency.AddCurrency(Mathf.RoundToInt((GameManager.instance.GetRelicValue(71))), 1);
            GameManager.instance.procketRelics.RelicProcked(71, 2);
        }
        GameManager.instance.statCounter.StatChange(19, 1);
    }

    /// <summary>
    /// Moves the outline toward the selected chest and turns input into UI button submits. Chat
    /// voting input is handled before the isSelected guard, so it still works after the vote has
    /// started.
    /// </summary>
    void Update()
    {
        // Outline x example: in an outfit room with chat voting, selection -1 gives (-1 + 0.5) *
        // 1.5 * 2.125 = -1.59375. Lerping 30% of the remaining gap each frame eases the outline
        // there.
        float target = currentSelection;
        if (isOutfitTreasure)
            target += 0.5f;

        if (twitchIntegrationEnabled)
        {
            target *= 1.5f;
        }
        relicOutline.transform.position = Vector3.Lerp(relicOutline.transform.position, new Vector3(target * 2.125f, 5.125f, 0), .3f);

        // While chat is picking, vote counts refresh every frame and may move the selection to the
        // current leader.
        if (GameManager.instance.twitch.chatIsPicking)
        {
            UpdateVoteNumbers();

            if (playerInput.actions["Submit"].WasPressedThisFrame() || playerInput.actions["Attack"].WasPressedThisFrame())
            {
                isPressed = true;
                ExecuteEvents.Execute<ISubmitHandler>(buttonSelect.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            }
        }

        if (isSelected || !controlsEnabled || GameManager.instance.gameIsPaused)
            return;


        // The ±0.2 thresholds ignore small stick drift. Only one step happens per push because
        // isPressed latches.
        if (playerInput.actions["Navigate"].ReadValue<Vector2>().x < -0.2f && !isPressed)
        {
            isPressed = true;
            ExecuteEvents.Execute<ISubmitHandler>(buttonLeft.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);

        }
        else if (playerInput.actions["Navigate"].ReadValue<Vector2>().x > 0.2f && !isPressed)
        {
            isPressed = true;
            ExecuteEvents.Execute<ISubmitHandler>(buttonRight.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
        else if (playerInput.actions["Navigate"].ReadValue<Vector2>() == Vector2.zero)
        {
            isPressed = false;
        }

        //Click
        if (playerInput.actions["Submit"].WasPressedThisFrame() || (playerInput.actions["Attack"].WasPressedThisFrame() && (!GameManager.instance.saveLoad.mouseAimEnabled || !(GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse"))))
        {
            // Attack confirms only when mouse aiming is off or the control scheme is not
            // "Keyboard&Mouse". Setting isPressed also blocks navigation until the stick returns
            // to rest.
            isPressed = true;
            ExecuteEvents.Execute<ISubmitHandler>(buttonSelect.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
        
    }

    /// <summary>
    /// Intro timeline, about 2.2 seconds with three chests. It waits 0.4 s before the camera
    /// follows cameraTarget, then 0.9 s, then shows the chests 0.12 s apart. After another 0.24 s
    /// it shows the name panel and chat UI, and 0.3 s later it shows the arrows and enables input.
    /// </summary>
    IEnumerator StartEnum()
    {
        yield return new WaitForSeconds(0.4f);

        cameraController.target = cameraTarget.gameObject;

        yield return new WaitForSeconds(0.9f);


        for (int i = 0; i < chestAnimators.Length; i++)
        {
            chestAnimators[i].SetInteger("ActionNum", -1); //Chests Appear
            yield return new WaitForSeconds(0.12f);
        }

        yield return new WaitForSeconds(0.24f);

        nameDescriptionAnim.SetInteger("ActionNum", 1);

        if (twitchIntegrationEnabled)
        {
            for (int i = 0; i < infoTextClouds.Length; i++)
            {
                infoTextClouds[i].gameObject.SetActive(true);
            }
            twitchIcon.gameObject.SetActive(true);
            // The timer text starts at the configured vote length, the same value ChatPickingTimer
            // counts down from.
            twitchTimerText.text = GameManager.instance.saveLoad.twitchSettings[2].ToString();

            UpdateVoteNumbers();
        }

        yield return new WaitForSeconds(0.3f);

        arrowsAnim.SetInteger("ActionNum", 1); //Arrows appear
        controlsEnabled = true;
    }

    /// <summary>
    /// Entry point for the arrow buttons, passing a relative step.
    /// </summary>
    public void ChangeSelectionButton(int direction)
    {
        ChangeSelection(direction, false);
    }

    /// <summary>
    /// Moves by direction steps or, when chatSelected is true, jumps straight to chest direction.
    /// Chat moves skip the isSelected guard so the vote leader can still be highlighted after
    /// ConfirmSelection has opened the vote.
    /// </summary>
    public void ChangeSelection(int direction, bool chatSelected)
    {
        if (isSelected && !chatSelected)
            return;

        if (chatSelected)
        {
            currentSelection = direction;
        }
        else
        {
            currentSelection += direction;
        }

        // Normal rooms cycle through -1..1, so stepping right from 1 gives 2, which wraps to -1.
        // Outfit rooms cycle through -1..0, so 1 wraps to -1 and -2 wraps to 0.
        if (isOutfitTreasure && currentSelection > 0)
            currentSelection = -1;
        else if (isOutfitTreasure && currentSelection < -1)
            currentSelection = 0;
        else if (currentSelection > 1)
            currentSelection = -1;
        else if (currentSelection < -1)
            currentSelection = 1;

        relicOutline.color = rarityColors[rarity[currentSelection + 1]];
        buttonLeft.interactable = true;
        buttonRight.interactable = true;

        // In chat mode the panel keeps showing the voting instructions, so relic texts appear only
        // when the player picks alone.
        if (!twitchIntegrationEnabled)
        {
            switch (currentSelection)
            {
                case -1:
                    SetTextsToUI(relic1, availableRelics[0]);
                    break;
                case 0:
                    SetTextsToUI(relic2, availableRelics[1]);
                    break;
                case 1:
                    SetTextsToUI(relic3, availableRelics[2]);
                    break;
            }
        }
    }

    /// <summary>
    /// Builds the three offers. It filters unlocked relics by treasure type and splits them by
    /// rarity string, then for each chest rolls a tier with fallbacks, removes the pick from its
    /// bucket and records its rarity. Afterwards it applies the boss and cheat overrides, curse
    /// rolls, sprites and texts. It appends to field lists and is called once, from Start.
    /// </summary>
    void SetRelicsToChests()
    {
        Debug.Log("Treasure Room SetRelicsToChests");
        //UNLOCKED RELIC CHECKCHECK
        if (!isOutfitTreasure)
        {
            // Normal chests accept an unlocked relic only if it is not owned, not gem-specific,
            // not disabled for this outfit or run, not specific to any of the three outfits and
            // not negative.
            unlockedRelicIDs = GameManager.instance.GetUnlockedRelicIDs();
            for (int i = 0; i < unlockedRelicIDs.Length; i++)
            {
                if (!GameManager.instance.runSettings.currentRelics.Contains(unlockedRelicIDs[i]) && !GameManager.instance.gemSpecificRelics.Contains(unlockedRelicIDs[i]) && !GameManager.instance.runSettings.outfitDissabledRelics[GameManager.instance.runSettings.selectedOutfitNum].Contains(unlockedRelicIDs[i])
                    && !GameManager.instance.runSettings.runDissabledRelics.Contains(unlockedRelicIDs[i]) && !GameManager.instance.runSettings.outfitSpecificRelics[0].Contains(unlockedRelicIDs[i]) && !GameManager.instance.runSettings.outfitSpecificRelics[1].Contains(unlockedRelicIDs[i])
                    && !GameManager.instance.runSettings.outfitSpecificRelics[2].Contains(unlockedRelicIDs[i]) && !GameManager.instance.runSettings.runAvailableNegativeRelics.Contains(unlockedRelicIDs[i]) && !GameManager.instance.allNegativeRelics.Contains(unlockedRelicIDs[i]))
                {
                    availableRelicsNow.Add(unlockedRelicIDs[i]);
                }
            }
        }
        else if (isGemTreasure)
        {
            // Gem chests accept only gem-specific relics that are not owned and not disabled for
            // the run.
            unlockedRelicIDs = GameManager.instance.GetUnlockedRelicIDs();
            for (int i = 0; i < unlockedRelicIDs.Length; i++)
            {
                if ((GameManager.instance.gemSpecificRelics.Contains(unlockedRelicIDs[i]) && !GameManager.instance.runSettings.currentRelics.Contains(unlockedRelicIDs[i]) && !GameManager.instance.runSettings.runDissabledRelics.Contains(unlockedRelicIDs[i])))
                {
                    availableRelicsNow.Add(unlockedRelicIDs[i]);
                }
            }
        }
        else
        {
            // Outfit chests accept only relics specific to the selected outfit, excluding owned,
            // run-disabled and negative ones.
            unlockedRelicIDs = GameManager.instance.GetUnlockedRelicIDs();
            for (int i = 0; i < unlockedRelicIDs.Length; i++)
            {
                if (!GameManager.instance.runSettings.currentRelics.Contains(unlockedRelicIDs[i]) && !GameManager.instance.runSettings.runDissabledRelics.Contains(unlockedRelicIDs[i]) && GameManager.instance.runSettings.outfitSpecificRelics[GameManager.instance.runSettings.selectedOutfitNum].Contains(unlockedRelicIDs[i])
                    && !GameManager.instance.runSettings.runAvailableNegativeRelics.Contains(unlockedRelicIDs[i]) && !GameManager.instance.allNegativeRelics.Contains(unlockedRelicIDs[i]))
                {
                    availableRelicsNow.Add(unlockedRelicIDs[i]);
                }
            }
        }

        //RARITY ASSIGN
        for (int i = 0; i < availableRelicsNow.Count; i++)
        {
            // Index 2 of the relic texts must match one of these four strings exactly. A relic
            // with any other value enters no bucket and is never offered.
            switch (TextDivider(availableRelicsNow[i])[2])
            {
                case "2":
                    commonRelics.Add(availableRelicsNow[i]);
                    break;
                case "0.5":
                    uncommonRelics.Add(availableRelicsNow[i]);
                    break;
                case "0.25":
                    rareRelics.Add(availableRelicsNow[i]);
                    break;
                case "0.1":
                    epicRelics.Add(availableRelicsNow[i]);
                    break;
            }
        }

        //FOR EACH SELECTION
        for (int i = 0; i < 3; i++)
        {
            // Normal rooms draw all three relics, while gem and outfit rooms draw two and put ID 0
            // in the third slot.
            if (!isOutfitTreasure)
            {
                // Each tier falls back to the other buckets when its own is empty, and 238 fills
                // the slot when all four are empty, so every chest gets an ID. With addedChance
                // 0.2, rolls span [0, 1.2], so a roll at or below 0.1 (about 8.3%) tries rare
                // first.
                float rarityDecider = Random.Range(0.0f, 1f + addedChance);
                // The epic-first tier is reached by every roll in a boss treasure. Otherwise only
                // rolls at or below 0.0025 reach it, and only once addedChance is under -0.4.
                if ((rarityDecider <= 0.0025f && addedChance < -0.4f) || GameManager.instance.nextTreasureIsBossTreasure) //BOSS TREASURE OR LVL 9>
                {
                    if (epicRelics.Count > 0)
                    {
                        availableRelics.Add(epicRelics[Random.Range(0, epicRelics.Count)]);
                    }
                    else if (rareRelics.Count > 0)
                    {
                        availableRelics.Add(rareRelics[Random.Range(0, rareRelics.Count)]);
                    }
                    else if (uncommonRelics.Count > 0)
                    {
                        availableRelics.Add(uncommonRelics[Random.Range(0, uncommonRelics.Count)]);
                    }
                    else if (commonRelics.Count > 0)
                    {
                        availableRelics.Add(commonRelics[Random.Range(0, commonRelics.Count)]);
                    }
                    else
                    {
                        availableRelics.Add(238);
                    }
                }
                else if (rarityDecider <= 0.1f) //9% EPIC
                {
                    if (rareRelics.Count > 0)
                    {
                        availableRelics.Add(rareRelics[Random.Range(0, rareRelics.Count)]);
                    }
                    else if (uncommonRelics.Count > 0)
                    {
                        availableRelics.Add(uncommonRelics[Random.Range(0, uncommonRelics.Count)]);
                    }
                    else if (commonRelics.Count > 0)
                    {
                        availableRelics.Add(commonRelics[Random.Range(0, commonRelics.Count)]);
                    }
                    else if (epicRelics.Count > 0)
                    {
                        availableRelics.Add(epicRelics[Random.Range(0, epicRelics.Count)]);
                    }
                    else
                    {
                        availableRelics.Add(238);
                    }
                }
                else if (rarityDecider <= 0.25f) //15% RARE
                {
                    if (uncommonRelics.Count > 0)
                    {
                        availableRelics.Add(uncommonRelics[Random.Range(0, uncommonRelics.Count)]);
                    }
                    else if (commonRelics.Count > 0)
                    {
                        availableRelics.Add(commonRelics[Random.Range(0, commonRelics.Count)]);
                    }
                    else if (rareRelics.Count > 0)
                    {
                        availableRelics.Add(rareRelics[Random.Range(0, rareRelics.Count)]);
                    }
                    else if (epicRelics.Count > 0)
                    {
                        availableRelics.Add(epicRelics[Random.Range(0, epicRelics.Count)]);
                    }
                    else
                    {
                        availableRelics.Add(238);
                    }
                }
                else //COMMON E GECEN HERSEY
                {
                    if (commonRelics.Count > 0)
                    {
                        availableRelics.Add(commonRelics[Random.Range(0, commonRelics.Count)]);
                    }
                    else if (uncommonRelics.Count > 0)
                    {
                        availableRelics.Add(uncommonRelics[Random.Range(0, uncommonRelics.Count)]);
                    }
                    else if (rareRelics.Count > 0)
                    {
                        availableRelics.Add(rareRelics[Random.Range(0, rareRelics.Count)]);
                    }
                    else if (epicRelics.Count > 0)
                    {
                        availableRelics.Add(epicRelics[Random.Range(0, epicRelics.Count)]);
                    }
                    else
                    {
                        availableRelics.Add(238);
                    }
                }
            }
            else if (isGemTreasure)
            {
                if (i < 2)
                {
                    // Gem rolls use the same shifted range. At addedChance 0 they try epic first
                    // 3% of the time, rare 7%, uncommon 15% and common for the rest.
                    float gemTreasureRarityDecider = Random.Range(0.0f, 1f + addedChance);
                    if (gemTreasureRarityDecider <= 0.03f) //3% EPIC
                    {
                        if (epicRelics.Count > 0)
                        {
                            availableRelics.Add(epicRelics[Random.Range(0, epicRelics.Count)]);
                        }
                        else if (rareRelics.Count > 0)
                        {
                            availableRelics.Add(rareRelics[Random.Range(0, rareRelics.Count)]);
                        }
                        else if (uncommonRelics.Count > 0)
                        {
                            availableRelics.Add(uncommonRelics[Random.Range(0, uncommonRelics.Count)]);
                        }
                        else if (commonRelics.Count > 0)
                        {
                            availableRelics.Add(commonRelics[Random.Range(0, commonRelics.Count)]);
                        }
                        else
                        {
                            availableRelics.Add(238);
                        }
                    }
                    else if (gemTreasureRarityDecider <= 0.1f) //7% RARE
                    {
                        if (rareRelics.Count > 0)
                        {
                            availableRelics.Add(rareRelics[Random.Range(0, rareRelics.Count)]);
                        }
                        else if (uncommonRelics.Count > 0)
                        {
                            availableRelics.Add(uncommonRelics[Random.Range(0, uncommonRelics.Count)]);
                        }
                        else if (commonRelics.Count > 0)
                        {
                            availableRelics.Add(commonRelics[Random.Range(0, commonRelics.Count)]);
                        }
                        else if (epicRelics.Count > 0)
                        {
                            availableRelics.Add(epicRelics[Random.Range(0, epicRelics.Count)]);
                        }
                        else
                        {
                            availableRelics.Add(238);
                        }
                    }
                    else if (gemTreasureRarityDecider <= 0.25f) //15% UNCOMMON
                    {
                        if (uncommonRelics.Count > 0)
                        {
                            availableRelics.Add(uncommonRelics[Random.Range(0, uncommonRelics.Count)]);
                        }
                        else if (commonRelics.Count > 0)
                        {
                            availableRelics.Add(commonRelics[Random.Range(0, commonRelics.Count)]);
                        }
                        else if (rareRelics.Count > 0)
                        {
                            availableRelics.Add(rareRelics[Random.Range(0, rareRelics.Count)]);
                        }
                        else if (epicRelics.Count > 0)
                        {
                            availableRelics.Add(epicRelics[Random.Range(0, epicRelics.Count)]);
                        }
                        else
                        {
                            availableRelics.Add(238);
                        }
                    }
                    else //COMMON E GECEN HERSEY
                    {
                        if (commonRelics.Count > 0)
                        {
                            availableRelics.Add(commonRelics[Random.Range(0, commonRelics.Count)]);
                        }
                        else if (uncommonRelics.Count > 0)
                        {
                            availableRelics.Add(uncommonRelics[Random.Range(0, uncommonRelics.Count)]);
                        }
                        else if (rareRelics.Count > 0)
                        {
                            availableRelics.Add(rareRelics[Random.Range(0, rareRelics.Count)]);
                        }
                        else if (epicRelics.Count > 0)
                        {
                            availableRelics.Add(epicRelics[Random.Range(0, epicRelics.Count)]);
                        }
                        else
                        {
                            availableRelics.Add(238);
                        }
                    }
                }
                else
                {
                    availableRelics.Add(0);
                }
            }
            else
            {
                if (i < 2)
                {
                    // Outfit rarity depends only on player level; an empty bucket falls back to
                    // the other buckets, and 238 is used when every bucket is empty.
                    if (GameManager.instance.runSettings.currentPlayerLevel < 3)
                    {
                        availableRelics.Add(PickOutfitRelic(commonRelics));
                    }
                    else if (GameManager.instance.runSettings.currentPlayerLevel < 5)
                    {
                        availableRelics.Add(PickOutfitRelic(uncommonRelics));
                    }
                    else if (GameManager.instance.runSettings.currentPlayerLevel < 7)
                    {
                        availableRelics.Add(PickOutfitRelic(rareRelics));
                    }
                    else
                    {
                        availableRelics.Add(PickOutfitRelic(epicRelics));
                    }
                }
                else
                {
                    availableRelics.Add(0);
                }
            }

            //RARITY WAY
            if (commonRelics.Contains(availableRelics[i]))
            {
                commonRelics.Remove(availableRelics[i]);
                rarity[i] = 0;
            }
            else if (uncommonRelics.Contains(availableRelics[i]))
            {
                uncommonRelics.Remove(availableRelics[i]);
                rarity[i] = 1;
            }
            else if (rareRelics.Contains(availableRelics[i]))
            {
                rareRelics.Remove(availableRelics[i]);
                rarity[i] = 2;
            }
            else if (epicRelics.Contains(availableRelics[i]))
            {
                epicRelics.Remove(availableRelics[i]);
                rarity[i] = 3;
            }
        }

        // The boss flag is spent on this room, so the forced top tier applies to one normal
        // treasure.
        if (GameManager.instance.nextTreasureIsBossTreasure && !isOutfitTreasure)
            GameManager.instance.nextTreasureIsBossTreasure = false;

        //CHEAT
        if (GameManager.instance.nextRelicCheat > -1 && !isOutfitTreasure)
        {
            availableRelics[1] = GameManager.instance.nextRelicCheat;
            GameManager.instance.nextRelicCheat = -1;
        }

        // Curse chance starts at 10%. Relic 259 with a value of 50 makes it 0.1 * 1.5 = 0.15.
        // Relic 255 in a plain outfit treasure sets it to 2, above any roll, so every eligible
        // offer is cursed.
        float curseChance = 0.1f;
        if (GameManager.instance.runSettings.currentRelics.Contains(259))
            curseChance *= (1 + GameManager.instance.GetRelicValue(259) * 0.01f);

        if (GameManager.instance.runSettings.currentRelics.Contains(255) && isOutfitTreasure && !isGemTreasure)
        {
            curseChance = 2;
        }

        // Curses are rolled for every offered ID before the pick, skipping IDs whose
        // relicNormalValues entry is -100. ConfirmSelection later clears the curse on the chests
        // not taken.
        for (int i = 0; i < availableRelics.Count; i++)
        {
            if (Random.Range(0.0f, 1.0f) < curseChance && GameManager.instance.relicNormalValues[availableRelics[i]] != -100)
                GameManager.instance.runSettings.isRelicCursed[availableRelics[i]] = true;
        }

        for (int i = 0; i < relicSprites.Length; i++)
        {
            relicSprites[i].sprite = GameManager.instance.GetRelicSprite(availableRelics[i]);
        }

        //TEXTS
        relic1 = TextDivider(availableRelics[0]);
        relic2 = TextDivider(availableRelics[1]);
        relic3 = TextDivider(availableRelics[2]);

        // Chat info clouds show the name in green above the description. Outfit rooms leave the
        // third cloud unset because that slot holds 0.
        infoTextClouds[0].text.text = "<color=#68D648>" + relic1[0] + "</color>" + "\n" + relic1[1];
        infoTextClouds[1].text.text = "<color=#68D648>" + relic2[0] + "</color>" + "\n" + relic2[1];

        if (!isOutfitTreasure)
            infoTextClouds[2].text.text = "<color=#68D648>" + relic3[0] + "</color>" + "\n" + relic3[1];

        if (twitchIntegrationEnabled)
        {
            relicName.text = LocalizationManager.Localize("Twitch.ChatPicksRelicsDescription1");
            relicDescription.text = LocalizationManager.Localize("Twitch.ChatPicksRelicsDescription2");
        }
        else
            SetTextsToUI(relic2, availableRelics[1]);

        // Tints the outline for the chest at the starting selection, which is the middle chest
        // when currentSelection is 0.
        relicOutline.color = rarityColors[rarity[currentSelection + 1]];

        Debug.Log("END Treasure Room SetRelicsToChests");
    }

    /// <summary>
    /// Returns the relic's text array from GameManager. Callers read [0] as the name, [1] as the
    /// description and [2] as the rarity string.
    /// </summary>
    string[] TextDivider(int relicID)
    {
        return GameManager.instance.GetRelicTexts(relicID);
    }

    /// <summary>
    /// Example: at player level 4 the caller passes the uncommon bucket. If no uncommon relic is
    /// left but commons remain, a random common is returned.
    /// </summary>
    private int PickOutfitRelic(List<int> bucket)
    {
        if (bucket.Count == 0)
            bucket = commonRelics.Count > 0 ? commonRelics : uncommonRelics.Count > 0 ? uncommonRelics : rareRelics.Count > 0 ? rareRelics : epicRelics;
        return bucket.Count > 0 ? bucket[Random.Range(0, bucket.Count)] : 238;
    }

    /// <summary>
    /// Writes the name and description into the shared panel.
    /// </summary>
    void SetTextsToUI(string[] relicTexts, int relicID)
    {
        relicName.text = relicTexts[0];
        relicDescription.text = relicTexts[1];
    }

    /// <summary>
    /// Mirrors chat votes into the clouds and moves the selection to a chest whose votes pass
    /// highestCount; vote slot i maps to selection i - 1. With votes 2, 5, 1 and highestCount 0,
    /// highestCount becomes 5 and the selection becomes 0. A later 5 on another chest will not take
    /// over.
    /// </summary>
    void UpdateVoteNumbers()
    {
        for (int i = 0; i < infoTextClouds.Length; i++)
        {
            infoTextClouds[i].votesText.text = GameManager.instance.twitchRelicVotes[i].ToString();
        }

        int chosenRelic = currentSelection;

        for (int i = 0; i < infoTextClouds.Length; i++)
        {
            if (GameManager.instance.twitchRelicVotes[i] > highestCount)
            {
                highestCount = GameManager.instance.twitchRelicVotes[i];
                chosenRelic = i - 1;
            }
        }

        if (currentSelection != chosenRelic)
            ChangeSelection(chosenRelic, true);
    }

    /// <summary>
    /// Counts down the configured vote length in one-second ticks, turning the text yellow, orange
    /// and red at 3, 2 and 1. It then waits one more second, hides the chat UI and confirms the
    /// leading chest. A length of 0 or less skips the countdown.
    /// </summary>
    IEnumerator ChatPickingTimer()
    {
        chatPickingInitiated = true;

        int timer = GameManager.instance.saveLoad.twitchSettings[2];
        twitchTimerText.text = timer.ToString();

        while (timer > 0)
        {
            yield return new WaitForSeconds(1);
            timer--;
            twitchTimerText.text = timer.ToString();
            if (timer == 3)
            {
                twitchTimerText.color = new Color32(231, 185, 64, 255);
            }
            else if (timer == 2)
            {
                twitchTimerText.color = new Color32(217, 89, 4, 255);
            }
            else if (timer == 1)
            {
                twitchTimerText.color = new Color32(184, 43, 28, 255);
            }

            // Re-enabling the text object each tick makes its components run their enable logic
            // again.
            twitchTimerText.gameObject.SetActive(false);
            twitchTimerText.gameObject.SetActive(true);
        }

        yield return new WaitForSeconds(1);
        twitchIcon.gameObject.SetActive(false);

        for (int i = 0; i < infoTextClouds.Length; i++)
        {
            infoTextClouds[i].gameObject.SetActive(false);
        }

        // isSelected must be cleared because the first ConfirmSelection set it. With
        // chatPickingInitiated now true, this call takes the chosen relic.
        isSelected = false;
        ConfirmSelection();
    }

    /// <summary>
    /// Guarded by isSelected so each pick runs once. In chat mode the first call only opens voting.
    /// Otherwise it handles the lucky clover, clears curses on the other chests, adds the relic and
    /// plays the pick-up.
    /// </summary>
    public void ConfirmSelection()
    {
        Debug.Log("Treasure Room ConfirmSelection");
        if (isSelected)
            return;
        isSelected = true;

        int choosenRelicID;

        if (twitchIntegrationEnabled && !chatPickingInitiated)
        {
            relicName.text = LocalizationManager.Localize("Twitch.ChatPicksRelicsDescription3");
            string commandText = ":\n\n<color=#e7b940>!vote1       !vote2       !vote3</color>";
            if (isOutfitTreasure)
            {
                commandText = ":\n\n<color=#e7b940>!vote1       !vote2</color>";
            }
            relicDescription.text = LocalizationManager.Localize("Twitch.ChatPicksRelicsDescription4") + commandText;

            // The streamer's own confirm counts as one vote for the current chest.
            GameManager.instance.twitchRelicVotes[currentSelection + 1]++;
            UpdateVoteNumbers();
            buttonSelect.gameObject.SetActive(false);
            GameManager.instance.twitch.chatIsPicking = true;
            StartCoroutine(ChatPickingTimer());
            return;
        }
        else
            choosenRelicID = availableRelics[currentSelection + 1];

        //LUCKY CLOVER
        if (choosenRelicID == 180 && !luckyCloverPickedUp)
        {
            PickUpAllRelicsLuckyClover();
            return;
        }

        else if (!luckyCloverPickedUp)
        {
            // Only the kept relic keeps its curse roll. In outfit rooms the third slot (i = 1)
            // holds ID 0 and is skipped.
            for (int i = -1; i < 2; i++)
            {
                if (i != currentSelection)
                {
                    if (!isOutfitTreasure || i != 1)
                        GameManager.instance.runSettings.isRelicCursed[availableRelics[i + 1]] = false;
                }
            }
        }
            

        //Pick up relic
        GameManager.instance.runSettings.currentRelics.Add(choosenRelicID);

        // This check runs after the add, so taking relic 251 itself also counts as owning it.
        if (GameManager.instance.runSettings.isRelicCursed[choosenRelicID] && !GameManager.instance.runSettings.currentRelics.Contains(251))
        {
            pickedUpCurse = true;
        }

        //Relic Pick up effects
        GameManager.instance.OnPickUpRelics(choosenRelicID);

        // Unchosen chests play action 1. During the clover pass every chest is taken, so none do.
        for (int i = 0; i < 3; i++)
        {
            if (currentSelection+1 != i && !luckyCloverPickedUp)
                chestAnimators[i].SetInteger("ActionNum", 1);
        }

        // Sorting order 100 draws the chosen chest above the others.
        chestAnimators[currentSelection + 1].gameObject.GetComponent<SpriteRenderer>().sortingOrder = 100;

        for (int i = 0; i < 3; i++)
        {
            ParticleSystem.EmissionModule em = particels[i].emission;
            em.enabled = true;
        }

        // In the clover pass this return skips camera and scene handling, which
        // PickUpAllRelicsLuckyClover does once after its loop.
        if (luckyCloverPickedUp)
            return;

        nameDescriptionAnim.SetInteger("ActionNum", 0);
        arrowsAnim.SetInteger("ActionNum", 0);
        cameraController.target = chestAnimators[currentSelection + 1].gameObject;
        StartCoroutine(LoadNextRoom());
        Debug.Log("END Treasure Room ConfirmSelection");
    }

    /// <summary>
    /// Sets the flag first so the three nested ConfirmSelection calls skip the clover branch and
    /// curse clearing. It then confirms each chest from -1 to 1, leaving currentSelection at 1, and
    /// starts LoadNextRoom once.
    /// </summary>
    void PickUpAllRelicsLuckyClover()
    {
        cameraController.target = chestAnimators[currentSelection + 1].gameObject;
        luckyCloverPickedUp = true;


        for (int i = -1; i < 2; i++)
        {
            currentSelection = i;
            isSelected = false;
            ConfirmSelection();
        }

        nameDescriptionAnim.SetInteger("ActionNum", 0);
        arrowsAnim.SetInteger("ActionNum", 0);

        StartCoroutine(LoadNextRoom());
    }

    /// <summary>
    /// Waits 3 s after a curse, or 1 s otherwise, then chooses the next scene. Outside outfit
    /// rooms, no dungeon levels means LevelSelect. Plain outfit rooms branch on entry 5 of the
    /// current room array, and every other case goes to LevelSelect.
    /// </summary>
    IEnumerator LoadNextRoom()
    {
        Debug.Log("Treasure Room LoadNextRoom");

        float waitTime = pickedUpCurse ? 3 : 1;

        yield return new WaitForSeconds(waitTime);
        if (GameManager.instance.runSettings.dungeonLevels == null && !isOutfitTreasure) //Level Select
        {
            GameManager.instance.LoadLevel("LevelSelect");
        }
        else
        {
            // At full dungeon progression the music switches to "GameMusic" and snapshot 1.
            if (GameManager.instance.GetDungeonProgression() == 1)
            {
                GameManager.instance.musicManager.ChangeClip("GameMusic", 3);
                GameManager.instance.musicManager.ChangeSnapShot(1, 1f);
            }

            if (GameManager.instance.GetCurrentRoomArray()[5] == 1 && isOutfitTreasure && !isGemTreasure) //Treasure Room
            {
                GameManager.instance.LoadLevel("TreasureRoom");
            }
            else if (GameManager.instance.GetCurrentRoomArray()[5] == 3 && isOutfitTreasure && !isGemTreasure) //GEM TREASURE
            {
                // An available gem equip is used up by loading ChestScene. Without one,
                // nextTreasureIsGem makes the reloaded OutfitTreasureRoom start as a gem treasure.
                if (GameManager.instance.runSettings.gemEquipAvailable)
                {
                    GameManager.instance.runSettings.gemEquipAvailable = false;
                    GameManager.instance.LoadLevel("ChestScene");
                }
                else
                {
                    GameManager.instance.nextTreasureIsGem = true;
                    GameManager.instance.LoadLevel("OutfitTreasureRoom");
                }
            }
            else if (GameManager.instance.GetCurrentRoomArray()[5] == 2 && isOutfitTreasure && !isGemTreasure) //End
            {
                GameManager.instance.LoadLevel("MainMenu");
            }                       
            else
            {
                GameManager.instance.LoadLevel("LevelSelect");
            }

        }
    }
}
