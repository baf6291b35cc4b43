/*
 * Drives the locker-room scene between runs: the player walks in, picks an unlocked outfit, spends
 * performance stars on relics and outfit upgrades, then walks out to level select. Start sets up
 * state and launches the RoomStart coroutine, which ends by calling ChangeSelection(0).
 * ChangeSelection restarts UpdateOutfitLevels, which rebuilds the quest rows and recounts
 * numberOfStarsLeft from completed quests. OutfitConfirm leads to OutfitSelectOver, which adds
 * stars from the difficulty score and either ends the room at once or opens the star shop built by
 * SetAllItems and GetRelics. ItemSelected and BuyItem serve that shop until ConfirmRelics starts
 * RoomEnd. The flag somethingIsHappening gates input in Update throughout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LockerRoom : MonoBehaviour
{
    [Header("PLAYER")]
    public Animator playerAnim;
    public Rigidbody2D playerBody2D;

    [Header("LOCKER")]
    public Animator lockerAnim;
    public AudioSource audioSource;
    public AudioClip positiveSound;
    public AudioClip negativeSound;
    public AudioClip levelUpSound;
    public AudioClip clickSound;

    [Header("DATA")]
    public TextMeshProUGUI dayCounter;
    public Image lockerUI;
    /// <summary>
    /// Target on-screen position for the locker panel; Update eases the panel's y toward this value
    /// each frame, so methods move the panel just by assigning a new target.
    /// </summary>
    public Vector3 lockerPositionHolder;

    public Image textBoxUI;
    /// <summary>
    /// Target position for the text box, eased toward in Update the same way as the locker panel.
    /// </summary>
    public Vector3 textBoxPositionHolder;

    public Button buttonUp;
    public Button buttonDown;
    public Button buttonSelect;

    /// <summary>
    /// Set once Cancel starts a scene load, so the same exit cannot fire again on a later frame.
    /// </summary>
    private bool isPressed;

    /// <summary>
    /// Index of the highlighted outfit; it indexes the outfit arrays, quest tables and
    /// name/description tables below.
    /// </summary>
    public int currentSelection;
    public bool isSelected;

    public Image[] outfitOutlines;
    public Image[] outfitImages;
    public Image[] lockerPositions;

    [Space(10f)]
    [Header("Names and Descriptions")]
    public string[] namesAndDescriptions;
    /// <summary>
    /// One localization key per outfit, indexed by outfit number.
    /// </summary>
    [TextArea(2, 6)] public string[] abilityDescriptions;
    /// <summary>
    /// Index 0 is the placeholder shown for locked outfits; outfit n uses index n + 1.
    /// </summary>
    public Sprite[] abilitySprites;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI description;
    public TextMeshProUGUI abilityText;
    public Image abilityImage;

    [Space(10f)]
    [Header("Player")]
    public SpriteRenderer playerSprite;
    public GameObject[] outfitPackages;

    [Space(20f)]
    [Header("Outfit Levels")]
    /* level up stats*/
    public Text killsToNextLevelText;
    public Slider[] levelSliders;
    public Text[] questProgressText;
    public Image[] starImages;
    public Sprite starImageEmpty;
    public Sprite starImageFull;

    public string[] allOutfitQuestNames;
    /// <summary>
    /// Filled in Start from the three arrays below, so that row n holds the quest name keys for
    /// outfit n.
    /// </summary>
    public string[][] outfitSpecificQuestNamesAll;

    public string[] outfitSpecificQuestNames1;
    public string[] outfitSpecificQuestNames2;
    public string[] outfitSpecificQuestNames3;

    public Text[] questNames;
    private int nextLevelKillsMultyplier = 30;
    public GameObject questPrefab;
    public GameObject questsWrapper;

    [Header("Performace Stars Menu")]
    public Image[] itemImagesBack;
    public Image[] itemImages;

    /// <summary>
    /// Thirteen entries: slots 0 to 9 hold relic descriptions and slots 10 to 12 hold outfit
    /// upgrade descriptions.
    /// </summary>
    private string[] itemDescriptions;
    public Sprite notAvailableBig;
    public Sprite[] consumablesSprites;
    public Color[] rarityColors;
    public Outline[] rarityOutlines;

    /// <summary>
    /// Reset to the count of completed quests by UpdateOutfitLevels, raised by OutfitSelectOver and
    /// spent by BuyItem.
    /// </summary>
    public int numberOfStarsLeft;
    public TextMeshProUGUI starsCountText;
    public Animator starsAnim;
    public GameObject arrows;
    public Button confirmButton1;

    public Sprite[] outfitUpgradeSprite;
    [TextArea(2, 6)]
    public string[] outfitExtraUpgradesDescriptions;
    public TextMeshProUGUI[] outfitExtraUpgradesCounter;


    [Header("INFO TEXT CLOUD")]
    public GameObject infoTextCloud;
    public TextMeshProUGUI infoText;
    public TextMeshProUGUI priceText;

    /// <summary>
    /// Relic IDs offered in the ten shop slots; -1 marks an empty slot.
    /// </summary>
    private int[] tenRelics = new int[10];
    /// <summary>
    /// Rarity per shop slot (0 common, 1 uncommon, 2 rare, -1 empty); the price of a slot is this
    /// value plus one star.
    /// </summary>
    private int[] relicRarities = new int[13];
    private List<int> commonRelics = new List<int>();
    private List<int> uncommonRelics = new List<int>();
    private List<int> rareRelics = new List<int>();
    private List<int> epicRelics = new List<int>();

    private bool roomEnded;
    /// <summary>
    /// Starts true, so Update ignores menu input until RoomStart finishes its entrance.
    /// </summary>
    public bool somethingIsHappening = true;
    private bool canExitToMainMenu;
    public GameObject canExitToMainMenuUI;


    [Header("MODIFIERS")]
    private bool modifiersUnlocked;
    public bool modifierMenuOpened;
    public GameObject modifierSign;
    public GameObject modifierMenu;
    private UnityEngine.InputSystem.PlayerInput playerInput;

    void Start()
    {
        GameManager.instance.pauseMenu.canBePaused = false;
        GameManager.instance.gameIsPaused = false;

        // Storing the current positions as targets keeps the panels still until a method assigns a
        // new target.
        lockerPositionHolder = lockerUI.transform.position;
        textBoxPositionHolder = textBoxUI.transform.position;
        GameManager.instance.UpdateQuestNumbers();

        playerInput = GameManager.instance.playerInput;

        // The three arrays are reversed in place from their inspector order; UpdateOutfitLevels
        // later replaces them with arrays built from spawned quest rows.
        System.Array.Reverse(levelSliders);
        System.Array.Reverse(questProgressText);
        System.Array.Reverse(starImages);

        modifierSign.SetActive(false);

        // Looks for any modifier relic the save has unlocked; setting i to the length ends the
        // loop after the first match.
        for (int i = 0; i < GameManager.instance.modifierRelics.Length; i++)
        {
            if (GameManager.instance.saveLoad.unlockedRelics[GameManager.instance.modifierRelics[i]] > 0)
            {
                modifiersUnlocked = true;
                modifierSign.SetActive(true);
                playerAnim.transform.position = new Vector3(-10f, playerAnim.transform.position.y, 0);
                i = GameManager.instance.modifierRelics.Length;
            }            
        }

        HandleOutfitLocks();
        StartCoroutine(RoomStart());
        outfitSpecificQuestNamesAll = new string[][] { outfitSpecificQuestNames1, outfitSpecificQuestNames2, outfitSpecificQuestNames3 };
        // Clone gives an independent copy of the unlocked gem counts, so later writes to the save
        // array do not change this holder.
        GameManager.instance.gemMasteryHolder = (int[])GameManager.instance.saveLoad.unlockedGems.Clone();
    }

    void Update()
    {
        // Lerp by 10 * deltaTime closes part of the remaining gap each frame; at 60 fps that is
        // about a sixth of the distance, which gives an ease-out.
        if (lockerPositionHolder.y != lockerUI.rectTransform.position.y)
            lockerUI.rectTransform.position = Vector3.Lerp(lockerUI.rectTransform.position, new Vector3(lockerUI.rectTransform.position.x, lockerPositionHolder.y, 0f), 10f * Time.deltaTime);

        if (textBoxPositionHolder.y != textBoxUI.rectTransform.position.y)
            textBoxUI.rectTransform.position = Vector3.Lerp(textBoxUI.rectTransform.position, new Vector3(textBoxUI.rectTransform.position.x, textBoxPositionHolder.y, 0f), 7.5f * Time.deltaTime);


        // While the modifier menu is open, Cancel is checked here, outside the
        // somethingIsHappening gate, so the player can still leave to the welcome screen.
        if(modifierMenuOpened && playerInput.actions["Cancel"].WasPressedThisFrame() && !isPressed && canExitToMainMenu)
        {
            isPressed = true;
            somethingIsHappening = true;
            audioSource.PlayOneShot(negativeSound);
            GameManager.instance.LoadLevel("WelcomeScreen");
            GameManager.instance.musicManager.ChangeSnapShot(1, 4f);
        }

        if (!somethingIsHappening)
        {
            // Only the vertical part of Move counts: a negative y steps down the list and a
            // positive y steps up, each only if that button is currently enabled.
            if (playerInput.actions["Move"].WasPressedThisFrame() && !isPressed && canExitToMainMenu)
            {                
                if (playerInput.actions["Move"].ReadValue<Vector2>().y < 0 && buttonDown.interactable)
                {
                    buttonDown.onClick.Invoke();
                }
                else if (playerInput.actions["Move"].ReadValue<Vector2>().y > 0 && buttonUp.interactable)
                {
                    buttonUp.onClick.Invoke();
                }
            }
            else if (playerInput.actions["Submit"].WasPressedThisFrame() && !isPressed && canExitToMainMenu)
            {
                // Submit presses the confirm button, so keyboard and gamepad go through the same
                // handler as a click.
                confirmButton1.onClick.Invoke();
            }
            else if (playerInput.actions["Cancel"].WasPressedThisFrame() && !isPressed && canExitToMainMenu)
            {
                isPressed = true;
                somethingIsHappening = true;
                audioSource.PlayOneShot(negativeSound);
                GameManager.instance.LoadLevel("WelcomeScreen");
                GameManager.instance.musicManager.ChangeSnapShot(1, 4f);
            }
        }
    }

    void HandleOutfitLocks()
    {
        // Assumes unlockedOutfits has at least as many entries as outfitImages; locked outfits are
        // drawn as black silhouettes.
        for(int i = 0; i < outfitImages.Length; i++)
        {
            if (!GameManager.instance.saveLoad.unlockedOutfits[i])
                outfitImages[i].color = Color.black;
        }
    }

    IEnumerator RoomStart()
    {
        somethingIsHappening = true;
        // The localized template carries a [[num]] placeholder, which is replaced with the saved
        // day number.
        string text = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.DayCounter");
        text = text.Replace("[[num]]", GameManager.instance.saveLoad.dayNumber.ToString()); 
        dayCounter.text = text;

        if(GameManager.instance.isSteamBuild && GameManager.instance.saveLoad.dayNumber >= 666)
        {
            GameManager.instance.steamIntegration.UnlockAchievement("ACH_Day666");
        }

        // Places the player off to the left; the walk below moves it at 5 units per second until
        // it crosses a threshold x.
        playerAnim.gameObject.transform.position = new Vector3(-11.0f, -1.3125f, 0f);
        yield return new WaitForSeconds(1.5f);
        
        if (modifiersUnlocked)
        {
            playerAnim.SetInteger("ActionNum", 1);
            playerBody2D.velocity = new Vector3(5f, 0f, 0f);
            // From x = -11 the player walks about 5.75 units to -5.25, roughly 1.15 seconds at the
            // set velocity.
            while (playerAnim.transform.position.x < -5.25f)
            {
                yield return null;
            }
            playerBody2D.velocity = Vector3.zero;
            playerAnim.SetInteger("ActionNum", 0);

            // The sign is scaled up to 1.1 and shrinks back toward 1 over 0.2 seconds, then is set
            // to exactly 1 to remove any remainder.
            modifierSign.transform.localScale = Vector3.one * 1.1f;
            float timer = 0f;
            while (timer < 0.2f)
            {
                timer += Time.deltaTime;
                modifierSign.transform.localScale = Vector3.MoveTowards(modifierSign.transform.localScale, Vector3.one, 1f * Time.deltaTime);
                yield return null;
            }
            modifierSign.transform.localScale = Vector3.one;

            modifierMenu.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            modifierMenuOpened = true;
            canExitToMainMenu = true;
            canExitToMainMenuUI.SetActive(true);
            // The coroutine waits here until modifierMenuOpened is set false; as the field is
            // public, that can come from outside this class.
            while (modifierMenuOpened)
            {
                yield return null;
            }
            audioSource.PlayOneShot(positiveSound);
            modifierMenu.SetActive(false);
            yield return new WaitForSeconds(0.25f);
        }
        
        playerAnim.SetInteger("ActionNum", 1);
        playerBody2D.velocity = new Vector3(5f, 0f, 0f);
        // Second walk up to x = -1.5, where the player stands in front of the locker.
        while (playerAnim.transform.position.x < -1.5f)
        {
            yield return null;
        }
        playerBody2D.velocity = Vector3.zero;
        playerAnim.SetInteger("ActionNum", 0);

        yield return new WaitForSeconds(0.2f);

        lockerAnim.SetInteger("ActionNum", 1);
        yield return new WaitForSeconds(0.2f);

        // Lifts the text box to 1.5 times the y of the first locker slot; Update then eases it
        // there.
        textBoxPositionHolder = new Vector3(textBoxUI.rectTransform.position.x, lockerPositions[0].rectTransform.position.y * 1.5f, textBoxUI.rectTransform.position.z);
        yield return new WaitForSeconds(0.5f);
        somethingIsHappening = false;
        canExitToMainMenu = true;
        canExitToMainMenuUI.SetActive(true);
        // A direction of 0 keeps outfit 0 selected and fills in its texts, buttons and quest rows.
        ChangeSelection(0);
    }

    //CONFIRM
    public void OutfitConfirm()
    {
        if (!somethingIsHappening)
        {
            // Only unlocked outfits proceed; a locked one just plays the negative sound.
            if (GameManager.instance.saveLoad.unlockedOutfits[currentSelection])
            {
                OutfitSelectOver();
                audioSource.PlayOneShot(positiveSound);
            }
            else
            {
                audioSource.PlayOneShot(negativeSound);
            }
        }
    }

    void OutfitSelectOver()
    {
        somethingIsHappening = true;
        canExitToMainMenu = false;
        canExitToMainMenuUI.SetActive(false);
        arrows.SetActive(false);
        GameManager.instance.pauseMenu.OpenGamepadCursor(true,3);
        GameManager.instance.runSettings.selectedOutfitNum = currentSelection;
        // Choosing an outfit advances the saved day counter by one.
        GameManager.instance.saveLoad.dayNumber++;
        playerSprite.material = GameManager.instance.playerMaterials[currentSelection];

        // Outfit 0 has no package object; outfit n turns on outfitPackages[n - 1].
        if (currentSelection > 0)
        {
            outfitPackages[currentSelection - 1].SetActive(true);
        }

        // Both panels are sent to the y of the fourth locker slot.
        lockerPositionHolder = new Vector3(lockerUI.rectTransform.position.x, lockerPositions[3].rectTransform.position.y, lockerUI.rectTransform.position.z);
        textBoxPositionHolder = new Vector3(textBoxUI.rectTransform.position.x, lockerPositions[3].rectTransform.position.y, textBoxUI.rectTransform.position.z);
        GameManager.instance.SetNewRunSettings(false);

        // Adds one star per full 50 points of difficulty score; for example, a score of 175 adds
        // 3.
        if (GameManager.instance.runSettings.currentDifficultyScore > 0)
            numberOfStarsLeft += Mathf.FloorToInt(GameManager.instance.runSettings.currentDifficultyScore / 50);

        if(GameManager.instance.runSettings.currentRelics.Contains(256))
        { 
            // Scales the star count by the relic's value times 0.01 and rounds up; for example, 5
            // stars with a value of 150 gives 7.5, which becomes 8.
            numberOfStarsLeft = Mathf.CeilToInt(numberOfStarsLeft * GameManager.instance.GetRelicValue(256) * 0.01f);
        }

        // With no stars to spend the shop is skipped and the room ends at once; otherwise the shop
        // is filled and its animation started.
        if (numberOfStarsLeft <= 0)
        {
            StartCoroutine(RoomEnd());
            GameManager.instance.SetRunDissabledRelics();
            audioSource.PlayOneShot(positiveSound);
        }
        else
        {
            SetAllItems();
            starsAnim.SetInteger("ActionNum", 1);
        }
    }

    public void ConfirmRelics()
    {
        // Closes the star menu and hides the info cloud before the walk-out.
        starsAnim.SetInteger("ActionNum", 0);
        infoTextCloud.SetActive(false);
        StartCoroutine(RoomEnd());
        audioSource.PlayOneShot(positiveSound);
    }

    IEnumerator RoomEnd()
    {
        somethingIsHappening = true;
        // From here on ItemSelected ignores hover and selection events.
        roomEnded = true;
        lockerAnim.SetInteger("ActionNum", 0);
        yield return new WaitForSeconds(0.5f);

        playerAnim.SetInteger("ActionNum", 1);
        playerBody2D.velocity = new Vector3(5f, 0f, 0f);
        yield return new WaitForSeconds(1f);

        // The level select load is requested first, and the run is then marked as saved and its
        // settings are saved.
        GameManager.instance.LoadLevel("LevelSelect");
        GameManager.instance.saveLoad.hasSavedRun = true;
        GameManager.instance.runSettings.SaveRunSettings();

        // Applies the effect of one upgrade slot per outfit: outfit 0 gains 30 currency per level
        // of slot 2, outfit 1 gains 4 max energy per level of slot 1, and outfit 2 loses 1 max
        // energy per level of slot 1; for example, outfit 1 with 2 levels gains 8.
        if(GameManager.instance.runSettings.selectedOutfitNum == 0)
        {
            GameManager.instance.currency.AddCurrency(GameManager.instance.runSettings.extraUpgrades[2] * 30, 1);
        }
        if (GameManager.instance.runSettings.selectedOutfitNum == 1)
        {
            GameManager.instance.runSettings.extraMaxEnergy += GameManager.instance.runSettings.extraUpgrades[1] * 4;
        }
        if (GameManager.instance.runSettings.selectedOutfitNum == 2)
        {
            GameManager.instance.runSettings.extraMaxEnergy += -GameManager.instance.runSettings.extraUpgrades[1];
        }
    }

    //SELECT
    public void SelectOutfit(float lockerPosition)
    {
        lockerPositionHolder = new Vector3(lockerUI.rectTransform.position.x, lockerPosition, lockerUI.rectTransform.position.z);
    }

    /// <summary>
    /// Direction is added to currentSelection, so -1 and +1 step through the list and 0 refreshes
    /// the current outfit; the up and down buttons are disabled at the ends of the list.
    /// </summary>
    public void ChangeSelection(int direction)
    {
        if (isSelected)
            return;

        currentSelection += direction;

        if(GameManager.instance.saveLoad.unlockedOutfits[currentSelection])
        {
            // Names and descriptions are interleaved: outfit n's name key sits at 2n and its
            // description key at 2n + 1.
            nameText.text = Assets.SimpleLocalization.LocalizationManager.Localize(namesAndDescriptions[2 * currentSelection]);
            description.text = Assets.SimpleLocalization.LocalizationManager.Localize(namesAndDescriptions[2 * currentSelection + 1]);
            string text = Assets.SimpleLocalization.LocalizationManager.Localize(abilityDescriptions[currentSelection]);
            abilityText.text = text;
            abilityImage.sprite = abilitySprites[currentSelection + 1];
        }
        else
        {
            nameText.text = "- ??? -";
            description.text = "- ??? -";
            abilityText.text = "- ??? -";
            abilityImage.sprite = abilitySprites[0];
        }

        buttonUp.interactable = true;
        buttonDown.interactable = true;

        if (currentSelection == 0)
        {
            buttonUp.interactable = false;
        }
        else if (currentSelection == outfitOutlines.Length - 1)
        {
            buttonDown.interactable = false;
        }

        // Every outline is switched off, and the locker target is set to the selected slot's y;
        // afterwards only the selected outline is switched on.
        for (int i = 0; i < outfitOutlines.Length; i++)
        {
            outfitOutlines[i].enabled = false;

            float newLockerPosition = lockerPositions[currentSelection].rectTransform.position.y;
            SelectOutfit(newLockerPosition);
        }

        outfitOutlines[currentSelection].enabled = true;

        // The coroutine is started and stopped by its string name, because StopCoroutine with a
        // name only stops coroutines started with that same name; this ends a running fill
        // animation before a new one begins.
        StopCoroutine("UpdateOutfitLevels");
        StartCoroutine("UpdateOutfitLevels");
    }

    IEnumerator UpdateOutfitLevels()
    {
        // The star budget is recounted from scratch for the newly highlighted outfit, one star per
        // completed quest.
        numberOfStarsLeft = 0;

        string[] temp = outfitSpecificQuestNamesAll[currentSelection];

        // Old quest rows are destroyed; Unity removes them at the end of the frame, while the new
        // rows are added right away.
        foreach (Transform child in questsWrapper.transform)
        {
            Destroy(child.gameObject);
        }

        levelSliders = new Slider[temp.Length];
        questProgressText = new Text[temp.Length];
        starImages = new Image[temp.Length];

        for (int i = 0; i < temp.Length; i++)
        {
            var objScript = Instantiate(questPrefab, questsWrapper.transform).GetComponent<QuestItem>();
            levelSliders[i] = objScript.levelSlider;
            questProgressText[i] = objScript.questProgressText;
            starImages[i] = objScript.startImage;

            string questText = Assets.SimpleLocalization.LocalizationManager.Localize(temp[i]);
            // Quest texts with a [[num]] placeholder show the quest's goal count.
            if(questText.Contains("[[num]]"))
            { 
                questText = questText.Replace("[[num]]", GameManager.instance.outfitQuestGoals[currentSelection, i].ToString());
            }
            objScript.questNameText.text = questText;

            levelSliders[i].value = 0;
            questProgressText[i].text = 0.ToString();
            levelSliders[i].maxValue = GameManager.instance.outfitQuestGoals[currentSelection, i];

            starImages[i].sprite = starImageEmpty;
            // A quest counts as done once its saved progress reaches its goal, which fills its
            // star and adds one performance star.
            if (GameManager.instance.saveLoad.outfitQuests[currentSelection, i] >= GameManager.instance.outfitQuestGoals[currentSelection, i])
            {
                starImages[i].sprite = starImageFull;
                numberOfStarsLeft++;
            }            
        }        

        // Ten steps, 0.1 seconds apart, each move the bar halfway toward the saved progress and
        // round; a goal of 40 goes 20, 30, 35, 38 and so on.
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < levelSliders.Length; j++)
            {
                levelSliders[j].value = Mathf.RoundToInt(Mathf.Lerp(levelSliders[j].value, GameManager.instance.saveLoad.outfitQuests[currentSelection, j], 0.5f));                
                questProgressText[j].text = levelSliders[j].value.ToString();
            }
            yield return new WaitForSeconds(0.1f);
        }
        // The final pass sets the exact saved values, because the rounded halving steps may not
        // have reached them.
        for (int j = 0; j < levelSliders.Length; j++)
        {
            levelSliders[j].value = GameManager.instance.saveLoad.outfitQuests[currentSelection, j];
            questProgressText[j].text = levelSliders[j].value.ToString();
        }        
    }


    //ITEM THINGS
    void SetAllItems()
    {
        // Builds the thirteen-slot shop: ten random relics followed by the three upgrades of the
        // chosen outfit.
        itemDescriptions = new string[13];
        tenRelics = GetRelics();
        string text = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.PerformaceStarsRemaining");
        text = text.Replace("[[num]]", numberOfStarsLeft.ToString());
        starsCountText.text = text;

        //RELICS IMAGES AND DESCRIPTIONS 
        for (int i = 0; i < 10; i++)
        {
            // An empty slot shows the not-available art and the sold-out text; BuyItem recognizes
            // a sold-out slot by that text.
            if (tenRelics[i] < 0)
            {
                itemImagesBack[i].sprite = notAvailableBig;
                itemImages[i].sprite = notAvailableBig;
                itemDescriptions[i] = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.SoldOut");
                continue;
            }
            itemImagesBack[i].sprite = GameManager.instance.GetRelicSprite(tenRelics[i]);
            itemImages[i].sprite = itemImagesBack[i].sprite;
            string[] relicTexts = GameManager.instance.GetRelicTexts(tenRelics[i]);
            // The relic's name is shown in color on the first line, followed by its description.
            itemDescriptions[i] = "<color=#9EF05B>" + relicTexts[0] + "</color>\n" + relicTexts[1];
        }

        for (int i = 10; i < 13; i++)
        {
            // Upgrade sprites and descriptions are stored three per outfit; for example, outfit 2
            // and slot 11 give index 1 + 6 = 7.
            int upgradeIndex = i - 10 + GameManager.instance.runSettings.selectedOutfitNum * 3;
            itemImagesBack[i].sprite = outfitUpgradeSprite[upgradeIndex];
            itemImages[i].sprite = itemImagesBack[i].sprite;
            itemDescriptions[i] = Assets.SimpleLocalization.LocalizationManager.Localize(outfitExtraUpgradesDescriptions[upgradeIndex]);
            // Upgrade slots always cost one star, and each opening of the shop resets every
            // upgrade count to 0 of 3.
            relicRarities[i] = 0;
            GameManager.instance.runSettings.extraUpgrades[i - 10] = 0;
            outfitExtraUpgradesCounter[i - 10].text = GameManager.instance.runSettings.extraUpgrades[i - 10].ToString() + "/3";
        }
    }

    int[] GetRelics()
    {
        int[] relics = new int[10];
        // Four common, four uncommon and two rare slots, followed by three 0 entries for the
        // upgrade slots.
        relicRarities = new int[] { 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 0, 0, 0 };

        // Fisher-Yates shuffle over the first ten entries only; Random.Range with ints excludes
        // its upper bound, so each i swaps with a slot between i and 9, and the upgrade entries
        // stay fixed.
        for (int i = 0; i < relics.Length; i++)
        {
            int temp = relicRarities[i];
            int randomIndex = Random.Range(i, relics.Length);
            relicRarities[i] = relicRarities[randomIndex];
            relicRarities[randomIndex] = temp;
        }

        // Fills the rarity pools before any pick is drawn from them.
        SortByRarity();

        // Each pick is removed from its pool, so no relic is offered twice. A pool with fewer
        // entries than its slots leaves the remaining slots empty (-1), shown as sold out.
        for (int i = 0; i < 10; i++)
        {
            switch (relicRarities[i])
            {
                case 0:
                    relics[i] = commonRelics.Count > 0 ? commonRelics[Random.Range(0, commonRelics.Count)] : -1;
                    commonRelics.Remove(relics[i]);
                    break;
                case 1:
                    relics[i] = uncommonRelics.Count > 0 ? uncommonRelics[Random.Range(0, uncommonRelics.Count)] : -1;
                    uncommonRelics.Remove(relics[i]);
                    break;
                case 2:
                    relics[i] = rareRelics.Count > 0 ? rareRelics[Random.Range(0, rareRelics.Count)] : -1;
                    rareRelics.Remove(relics[i]);
                    break;
                case 3:
                    if (epicRelics.Count > 0)
                    {
                        relics[i] = epicRelics[Random.Range(0, epicRelics.Count)];
                        epicRelics.Remove(relics[i]);
                    }
                    else
                    {
                        relics[i] = rareRelics.Count > 0 ? rareRelics[Random.Range(0, rareRelics.Count)] : -1;
                        relicRarities[i] = 2;
                        rareRelics.Remove(relics[i]);
                    }
                    break;
            }
            // A slot left without a relic is marked -1, which prices it out and marks it empty for
            // the other methods.
            if (relics[i] < 0)
                relicRarities[i] = -1;
        }

        for (int i = 0; i < 13; i++)
        {
            // Max(…, 0) gives empty slots the common outline color instead of indexing the array
            // with -1.
            rarityOutlines[i].effectColor = rarityColors[Mathf.Max(relicRarities[i], 0)];
        }

        return relics;
    }

    void SortByRarity()
    {
        // Refreshes the run-disabled list first, as the filter below reads it.
        GameManager.instance.SetRunDissabledRelics();
        List<int> excludedRelics = new List<int> { 15, 161, 180, 181 };
        int[] unlockedRelics = GameManager.instance.GetUnlockedRelicIDs();

        for (int i = 0; i < unlockedRelics.Length; i++)
        {
            int relicId = unlockedRelics[i];
            // Skips relics that are disabled for this outfit or this run, already owned, on the
            // fixed exclusion list, tied to a specific outfit, or negative.
            if (GameManager.instance.runSettings.outfitDissabledRelics[GameManager.instance.runSettings.selectedOutfitNum].Contains(relicId)
                || GameManager.instance.runSettings.runDissabledRelics.Contains(relicId)
                || GameManager.instance.runSettings.currentRelics.Contains(relicId)
                || excludedRelics.Contains(relicId)
                || GameManager.instance.runSettings.outfitSpecificRelics[0].Contains(relicId)
                || GameManager.instance.runSettings.outfitSpecificRelics[1].Contains(relicId)
                || GameManager.instance.runSettings.outfitSpecificRelics[2].Contains(relicId)
                || GameManager.instance.runSettings.runAvailableNegativeRelics.Contains(relicId)
                || GameManager.instance.allNegativeRelics.Contains(relicId))
                continue;

            // The pool is chosen by the third text entry of the relic compared as a string; a
            // relic whose entry matches none of the four cases joins no pool.
            switch (GameManager.instance.GetRelicTexts(relicId)[2])
            {
                case "2":
                    commonRelics.Add(relicId);
                    break;
                case "0.5":
                    uncommonRelics.Add(relicId);
                    break;
                case "0.25":
                    rareRelics.Add(relicId);
                    break;
                case "0.1":
                    epicRelics.Add(relicId);
                    break;
            }
        }
    }

    /// <summary>
    /// Hover and selection handler; an ID of 100 hides the cloud, and any other value must be a
    /// valid slot index from 0 to 12.
    /// </summary>
    public void ItemSelected(int itemPosId)
    {
        if (roomEnded)
            return;

        if (itemPosId == 100)
        {
            infoTextCloud.SetActive(false);
            return;
        }

        infoTextCloud.SetActive(true);
        infoTextCloud.transform.position = new Vector3(itemImagesBack[itemPosId].transform.position.x, itemImagesBack[itemPosId].transform.position.y, 0f);
        infoText.text = itemDescriptions[itemPosId];
        // The price shown is rarity + 1: common 1, uncommon 2, rare 3.
        priceText.text = (relicRarities[itemPosId] + 1).ToString();
    }

    public void BuyItem(int itemPosId)
    {
        // Both checks are needed, because a sold slot's rarity becomes -1 and its price 0, which
        // would pass the star check alone.
        if (relicRarities[itemPosId] + 1 > numberOfStarsLeft || itemDescriptions[itemPosId] == Assets.SimpleLocalization.LocalizationManager.Localize("Additional.SoldOut"))
        {
            audioSource.PlayOneShot(negativeSound);
            return;
        }

        // Each upgrade slot can be bought at most three times.
        if (itemPosId > 9 && GameManager.instance.runSettings.extraUpgrades[itemPosId - 10] >= 3)
        {
            audioSource.PlayOneShot(negativeSound);
            return;
        }

        audioSource.PlayOneShot(positiveSound);
        // For example, a rare relic costs 3 stars, so 4 stars leave 1.
        numberOfStarsLeft -= relicRarities[itemPosId] + 1;
        string text = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.PerformaceStarsRemaining");
        text = text.Replace("[[num]]", numberOfStarsLeft.ToString());
        starsCountText.text = text;

        if (itemPosId > 9)
        {
            GameManager.instance.runSettings.extraUpgrades[itemPosId - 10]++;
            outfitExtraUpgradesCounter[itemPosId - 10].text = GameManager.instance.runSettings.extraUpgrades[itemPosId - 10].ToString() + "/3";
        }
        else
        {
            // A bought relic's slot turns into a sold-out slot, and the relic is added to the run
            // and passed to the pickup handler.
            itemDescriptions[itemPosId] = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.SoldOut");
            relicRarities[itemPosId] = -1;
            rarityOutlines[itemPosId].effectColor = rarityColors[0];
            itemImagesBack[itemPosId].sprite = notAvailableBig;
            itemImages[itemPosId].sprite = notAvailableBig;
            GameManager.instance.runSettings.currentRelics.Add(tenRelics[itemPosId]);
            GameManager.instance.OnPickUpRelics(tenRelics[itemPosId]);
        }

        // Refreshes the info cloud so it shows the slot's new text and price.
        ItemSelected(itemPosId);
    }
}
