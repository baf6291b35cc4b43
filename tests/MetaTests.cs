// J14 bar shop, J15 codex, J16 stats and unlocks, J17 gems, J18 tutorial and cutscenes, J19 end of run: the scene objects
// that each screen holds, built here, stepped by the stand-in's frames.
using System.Collections.Generic;
using System.Linq;
using Febucci.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests for the meta screens between rooms: the bar shop, the codex, the unlock screen, the end
/// screen, cutscenes and dialogue, the tutorial room and the gem chest and pickup. Each test first
/// calls Game() to set up the shared GameManager with a run in progress. It then builds the
/// screen's object graph by hand, mostly with the root inactive until every field is set. Then it
/// steps frames or seconds and checks run settings, save data, object state and the active scene
/// name. Some tests call Engine.Reset and then Game() again, so that what they check is what was
/// written to the save and read back. Every test ends with NoErrors().
/// </summary>
public class MetaTests : EngineTest
{
    // ---------- shared set-up ----------

    /// <summary>The GameManager object with the Currency component that the scene puts on it, and a run in progress.</summary>
    static GameManager Game(int coins = 100)
    {
        // The run lists, coin count and bar costs are filled in here because the screens read
        // them. Tests that need other values change them after this call. Two tests use the
        // starting costs of 25 and 40 as the base for the doubled costs they assert.
        var gm = NewGameManager();
        gm.runSettings.currentRelics = new List<int>();
        gm.runSettings.runDissabledRelics = new List<int>();
        gm.runSettings.coins = coins;
        gm.runSettings.currentBarRefreshCost = 25;
        gm.runSettings.currentBarDebuffRemoveCost = 40;
        // Two rows of seven numbers. The chest test changes one entry of the first row, and the
        // menu then skips to the treasure room.
        gm.runSettings.dungeonLevels = new List<int[]> { new[] { 1, 1, 1, 0, 0, 0, 0 }, new[] { 4, 1, 1, 0, 0, 0, 0 } };
        // -1 marks an empty gem slot. The chest tests read this array back as, for example, { 2,
        // -1, -1, -1 } after one gem is equipped.
        gm.runSettings.equipedGems = new[] { -1, -1, -1, -1 };
        gm.playerMaterials = new[] { new Material(), new Material(), new Material() };
        return gm;
    }

    /// <summary>
    /// Makes a named object and adds a component of type T. The Unity bool check on parent leaves
    /// the object at the scene root when no parent is passed.
    /// </summary>
    static T Ui<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent) go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Sprite i is named name + i, so Sprites("gem", 4) gives gem0 to gem3. Asserts can then check
    /// which sprite was picked by its name alone.
    /// </summary>
    static Sprite[] Sprites(string name, int n) => Enumerable.Range(0, n).Select(i => new Sprite { name = name + i }).ToArray();

    /// <summary>The pause menu that every screen asks for its gamepad cursor.</summary>
    static PauseMenu Pause()
    {
        var go = new GameObject("PauseMenu");
        // The object stays inactive while its fields are assigned, so the PauseMenu's enable-time
        // code finds them set when the object is switched on.
        go.SetActive(false);
        var menu = go.AddComponent<PauseMenu>();
        menu.soundMutedImage = Ui<Image>("SoundMuted", go.transform);
        menu.musicMutedImage = Ui<Image>("MusicMuted", go.transform);
        menu.gamepadCursorControl = new GameObject("GamepadCursor");
        menu.settingsMenu = new GameObject("Settings");
        menu.exitMenu = new GameObject("Exit");
        menu.audio = go.AddComponent<AudioSource>();
        go.SetActive(true);
        return menu;
    }

    /// <summary>The player with its attack (energy gauge) as a room holds it.</summary>
    static PlayerAttack Player(GameObject player = null)
    {
        // The gauge's fill and text and a camera tagged MainCamera are created before PlayerAttack
        // is added, so they already exist when the component starts.
        Ui<RectTransform>("AttackWaveSliderFill");
        Ui<Text>("AttackWaveText");
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // When an object is passed, the attack goes onto it. RoomPlayer uses this to put health
        // and attack on one player.
        player ??= new GameObject("Player") { tag = "Player" };
        var attack = player.AddComponent<PlayerAttack>();
        attack.myAnim = player.AddComponent<Animator>();
        return attack;
    }

    // ---------- J14 bar shop ----------

    /// <summary>A save where relics 2 (common), 3 (uncommon) and 4 (rare) are the only ones unlocked.</summary>
    static GameManager BarGame(int coins)
    {
        var gm = Game(coins);
        // Only indices 2, 3 and 4 get 1. For example, i = 1 gives 0 and i = 3 gives 1, so the shop
        // can stock just those three relics.
        for (int i = 0; i < gm.saveLoad.unlockedRelics.Length; i++) gm.saveLoad.unlockedRelics[i] = i >= 2 && i <= 4 ? 1 : 0;
        // Each entry has four newline-separated lines: name, description, a number and a flavour
        // line.
        gm.relicNamesAndDescriptions[3] = "Relic 3\nDescription of relic 3\n0.5\nFlavour 3";
        gm.relicNamesAndDescriptions[4] = "Relic 4\nDescription of relic 4\n0.25\nFlavour 4";
        return gm;
    }

    static BartenderMenu Bar()
    {
        // EventSystem.current must exist because the first bar test moves the selection through
        // it.
        Ui<EventSystem>("EventSystem");
        Pause();
        Player();
        var go = new GameObject("Bar");
        // Kept inactive until all sprites, texts, buttons and outlines are assigned.
        go.SetActive(false);
        var bar = go.AddComponent<BartenderMenu>();
        bar.audioSource = go.AddComponent<AudioSource>();
        bar.infoTextCloud = new GameObject("InfoCloud");
        bar.infoText = Ui<TextMeshProUGUI>("InfoText", bar.infoTextCloud.transform);
        bar.priceText = Ui<TextMeshProUGUI>("PriceText", bar.infoTextCloud.transform);
        bar.bartenderSprites = Sprites("bartender", 4);
        bar.bartenderImage = Ui<Image>("Bartender", go.transform);
        bar.bartenderWantedSign = new GameObject("Wanted");
        bar.bartenderBackground = new GameObject("Background");
        bar.bartenderWantedSignBackground = new GameObject("WantedBackground");
        bar.bartenderBlinkImage = new GameObject("Blink");
        bar.bartenderText = Ui<TextMeshProUGUI>("BartenderText", new GameObject("Bubble").transform);
        bar.readyButton = Ui<Button>("Ready", go.transform);
        // Eight item slots. The tests treat slots 0 to 2 as relics, slot 6 as the curse removal
        // and slot 7 as the stock refresh.
        bar.itemImagesBack = Enumerable.Range(0, 8).Select(i => Ui<Image>("ItemBack" + i, go.transform)).ToArray();
        // Each item image is a child of its back image, so the selection and the outline belong to
        // the back object.
        bar.itemImages = Enumerable.Range(0, 8).Select(i => Ui<Image>("Item" + i, bar.itemImagesBack[i].transform)).ToArray();
        bar.notAvailableBig = new Sprite { name = "soldBig" };
        bar.notAvailableSmall = new Sprite { name = "soldSmall" };
        bar.consumablesSprites = Sprites("consumable", 7);
        bar.rarityColors = new[] { Color.white, Color.red, Color.white, Color.red };
        // Outlines are added only to the first three backs, the relic slots. The four rarity
        // colours are indexed separately from them.
        bar.rarityOutlines = Enumerable.Range(0, 3).Select(i => bar.itemImagesBack[i].gameObject.AddComponent<Outline>()).ToArray();
        bar.piggyImage = Ui<Image>("Piggy", go.transform);
        bar.brokenPiggySprite = new Sprite { name = "brokenPiggy" };
        bar.menuOpened = true;
        go.SetActive(true);
        // Two frames let the bar stock its slots before the tests read the sprites.
        Frames(2);
        return bar;
    }

    [Fact]
    public void BarSellsRelicsForCoinsThenSoldOutAndIsThatAll()
    {
        var gm = BarGame(100);
        var bar = Bar();
        Assert.Equal("What can I get you?", bar.bartenderText.text);
        // With only relics 2 to 4 unlocked, the three relic slots show them in order, and the last
        // slot shows consumable6.
        Assert.Equal(new[] { "relic2", "relic3", "relic4" }, bar.itemImages.Take(3).Select(i => i.sprite.name));
        Assert.Equal("consumable6", bar.itemImages[7].sprite.name);

        bar.ItemSelected(0);
        Assert.True(bar.infoTextCloud.activeSelf);
        // The price is read from the shown text. The coin check below uses that number, since the
        // exact price can vary within the asserted range.
        int price = int.Parse(bar.priceText.text);
        Assert.InRange(price, 21, 30);
        bar.BuyItem(0);
        // For example, a shown price of 25 leaves 75 of the 100 coins.
        Assert.Equal(100 - price, gm.runSettings.coins);
        Assert.Contains(2, gm.runSettings.currentRelics);
        Assert.Equal("soldBig", bar.itemImages[0].sprite.name);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[(int)StatCounter.posStatEnum.itemsBought]);
        Assert.False(bar.infoTextCloud.activeSelf);

        // A second buy of a sold slot changes neither the coins nor the itemsBought counter.
        bar.BuyItem(0); // sold out: nothing is taken
        Assert.Equal(100 - price, gm.runSettings.coins);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[(int)StatCounter.posStatEnum.itemsBought]);
        bar.ItemSelected(0);
        Assert.Equal("Sold out", bar.infoText.text);

        // Selecting the Ready button and waiting a frame makes the bartender ask "Is that all?".
        // Selecting an item puts him back on one of his three item lines.
        EventSystem.current.SetSelectedGameObject(bar.readyButton.gameObject);
        Frames(1);
        Assert.Equal("Is that all?", bar.bartenderText.text);
        EventSystem.current.SetSelectedGameObject(bar.itemImagesBack[1].gameObject);
        bar.ItemSelected(1);
        Assert.Contains(bar.bartenderText.text, new[] { "Good choice.", "That one is popular.", "Take your time." });
        NoErrors();
    }

    [Fact]
    public void BarRefusesTooFewCoinsSpendsKeysFirstAndRaisesRefreshAndCurseCosts()
    {
        // Ten coins is too little for any relic, so the first buys must be refused.
        var gm = BarGame(10);
        var bar = Bar();
        bar.BuyItem(2); // the rare relic costs at least 60
        Assert.Equal(10, gm.runSettings.coins);
        Assert.DoesNotContain(4, gm.runSettings.currentRelics);
        bar.BuyItem(6); // no curse to remove
        Assert.Equal(10, gm.runSettings.coins);

        // With a free upgrade the price shows "0". Even so, the buy with only 10 coins keeps the
        // key unspent.
        gm.runSettings.freeUpgrades = 1;
        bar.ItemSelected(0);
        Assert.Equal("0", bar.priceText.text);
        bar.BuyItem(0); // without relic 47 a key needs the coins too
        Assert.Equal(1, gm.runSettings.freeUpgrades);
        // With 100 coins the key is used up and the coins stay at 100, so the key pays in place of
        // the coins.
        gm.runSettings.coins = 100;
        bar.BuyItem(0); // a key is spent before the coins
        Assert.Equal(0, gm.runSettings.freeUpgrades);
        Assert.Equal(100, gm.runSettings.coins);
        Assert.Contains(2, gm.runSettings.currentRelics);

        // Relic 210 is added to the run so the curse slot has something to remove.
        gm.runSettings.currentRelics.Add(210);
        // Removal costs 40: coins go 100 to 60, and the next removal costs 80.
        bar.BuyItem(6);
        Assert.DoesNotContain(210, gm.runSettings.currentRelics);
        Assert.Equal(60, gm.runSettings.coins);
        Assert.Equal(80, gm.runSettings.currentBarDebuffRemoveCost);

        // Refresh costs 25: coins go 60 to 35, the refresh cost doubles to 50, and the sold relic
        // slot is restocked.
        bar.BuyItem(7); // refresh: 25 coins, the next refresh costs 50 and the stock is new
        Assert.Equal(35, gm.runSettings.coins);
        Assert.Equal(50, gm.runSettings.currentBarRefreshCost);
        bar.ItemSelected(7);
        Assert.Equal("50", bar.priceText.text);
        Assert.NotEqual("soldBig", bar.itemImages[0].sprite.name);
        // After the refresh the curse slot shows consumable5.
        Assert.Equal("consumable5", bar.itemImages[6].sprite.name);
        NoErrors();
    }

    // ---------- J16 stats and unlocks, J19 end of run ----------

    /// <summary>A relic entry as the codex and the unlock screen instantiate it: an object with the element on a child.</summary>
    static GameObject RelicPrefab()
    {
        // The element sits on a child, so the code that places and reads entries finds them
        // through GetComponentsInChildren, as Ids does.
        var prefab = Engine.NewPrefab("RelicElement");
        var child = Engine.NewPrefab("RelicImage");
        child.transform.SetParent(prefab.transform);
        var element = child.AddComponent<RelicPauseMenuElement>();
        element.relicImage = child.AddComponent<Image>();
        return prefab;
    }

    static EndScreen EndScreenObject()
    {
        var go = new GameObject("EndScreen");
        go.AddComponent<Animator>();
        var end = go.AddComponent<EndScreen>();
        end.enemiesKilledText = Ui<TextMeshProUGUI>("Kills", go.transform);
        end.roomsClearedText = Ui<TextMeshProUGUI>("Rooms", go.transform);
        end.coinText = Ui<TextMeshProUGUI>("Coins", go.transform);
        end.headerImage = Ui<Image>("Header", go.transform);
        end.headerText = Ui<TextMeshProUGUI>("HeaderText", go.transform);
        end.victoryHeaderSprite = new Sprite { name = "victory" };
        end.exclusiveBuildObject = new GameObject("Exclusive");
        // Starts inactive; the victory test checks that the end screen leaves it off.
        end.exclusiveBuildObject.SetActive(false);
        end.quickRestartButton = new GameObject("QuickRestart");
        end.homeScreenButton = new GameObject("Home");
        return end;
    }

    static UnlockNewThings NewStuffScene()
    {
        Pause();
        var go = new GameObject("NewStuff");
        // Inactive until the prefabs, grids, names and sounds are set.
        go.SetActive(false);
        var screen = go.AddComponent<UnlockNewThings>();
        var textPrefab = Engine.NewPrefab("NewThingText");
        screen.newThingTextObject = textPrefab.AddComponent<TextMeshProUGUI>();
        screen.relicPrefab = RelicPrefab();
        screen.allItemContainer = new GameObject("AllItems");
        // Builds two inactive holders, each with a grid child. The "Relics" grid goes to
        // relicsContainer and the "Modifiers" grid to relicsContainer2.
        foreach (var name in new[] { "Relics", "Modifiers" })
        {
            var holder = new GameObject(name + "Holder");
            holder.transform.SetParent(screen.allItemContainer.transform);
            // The holders start hidden. This is why Lines and Ids search inactive children too.
            holder.SetActive(false);
            var grid = new GameObject(name);
            grid.transform.SetParent(holder.transform);
            grid.AddComponent<GridLayoutGroup>();
            if (name == "Relics") screen.relicsContainer = grid; else screen.relicsContainer2 = grid;
        }
        screen.continueButton = new GameObject("Continue");
        screen.continueButton.SetActive(false);
        screen.outfitNames = new[] { "Outfit.Knight", "Outfit.Wizard", "Outfit.Darkness" };
        screen.roomTypeNames = Enumerable.Range(0, 9).Select(i => "Room" + i).ToArray();
        screen.audioSource = go.AddComponent<AudioSource>();
        screen.unlockSound = new AudioClip();
        screen.clickSound = new AudioClip();
        go.SetActive(true);
        return screen;
    }

    /// <summary>
    /// Collects every TextMeshProUGUI text under the container, inactive ones included.
    /// </summary>
    static string[] Lines(GameObject container) => container.GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.text).ToArray();

    [Fact]
    public void VictoryEndScreenSavesBestDifficultyAndShowsTheUnlocksThenWelcomeScreen()
    {
        var gm = Game(33);
        Pause();
        gm.isVictory = true;
        gm.saveLoad.hasSavedRun = true;
        // A relic is added to the run, which holds 33 coins, and difficulty 25 is beaten.
        gm.runSettings.currentRelics.Add(176);
        gm.runSettings.currentDifficultyScore = 25;
        gm.runSettings.enemiesKilledThisRound = 12;
        gm.runSettings.roomsClearedThisRun = 5;
        // 40 coins this round is what the end screen shows. The save later holds the run's 33
        // coins as prevCoinCount.
        gm.currency.coinsThisRound = 40;
        // 0 marks gem 1 as unlocked; the essence test shows a gem going from -1 to 0 when it is
        // picked up.
        gm.saveLoad.unlockedGems[1] = 0;
        var end = EndScreenObject();
        Frames(1);

        end.OpenEndScreen();
        Assert.Equal(new[] { "12", "5", "40", "Victory" }, new[] { end.enemiesKilledText.text, end.roomsClearedText.text, end.coinText.text, end.headerText.text });
        Assert.Equal("victory", end.headerImage.sprite.name);
        Assert.False(end.quickRestartButton.activeSelf);
        Assert.False(end.exclusiveBuildObject.activeSelf);
        Assert.Equal(1, end.GetComponent<Animator>().GetInteger("ActionNum"));
        // The save is read back in a new process. Difficulty 25 became the best, the coin count
        // was kept, and the saved run was cleared.
        Engine.Reset(DataFolder, "Test"); // a new process reads the save back
        gm = Game();
        Assert.Equal(25, gm.saveLoad.highestBeatenDifficulty);
        Assert.Equal(33, gm.saveLoad.prevCoinCount);
        Assert.False(gm.saveLoad.hasSavedRun);

        gm.isVictory = true;
        // GlobalDeath(false) after a victory counts stat 78 and, three frames later, loads the
        // NewStuff scene. Unlocks are already queued in newStuff by then.
        EndScreenObject().GlobalDeath(false);
        Frames(3);
        Assert.Equal("NewStuff", SceneManager.GetActiveScene().name);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[78]);
        // Difficulty 25 unlocks the negative-modifier pairs at 0 and 20 (239 with 244, 240 with
        // 257) together with 93.
        Assert.Equal(new[] { 93, 239, 244, 240, 257 }, gm.newStuff);

        var screen = NewStuffScene();
        // Four seconds pass before checking the texts, the grids and the continue button.
        Engine.Seconds(4);
        Assert.Contains("- New modifier:", Lines(screen.allItemContainer));
        Assert.Contains("- New relic:", Lines(screen.allItemContainer));
        // Relic 93 goes into the relics grid and the other four entries into the second grid.
        Assert.Equal(4, screen.relicsContainer2.transform.childCount);
        Assert.Equal(93, screen.relicsContainer.GetComponentInChildren<RelicPauseMenuElement>().relicID);
        Assert.Equal(1, gm.saveLoad.unlockedRelics[239]);
        Assert.True(screen.continueButton.activeSelf);
        // Submit on the finished screen clears newStuff and goes to the welcome screen.
        gm.playerInput.actions["Submit"].Press();
        Frames(3);
        Assert.Empty(gm.newStuff);
        Assert.Equal("WelcomeScreen", SceneManager.GetActiveScene().name);
        NoErrors();
    }

    [Fact]
    public void DefeatKeepsTheBestDifficultyCountsTheLossAndQuickRestartGoesToTheLocker()
    {
        var gm = Game();
        Pause();
        // A best of 50 against a lost run at 90: a defeat must not replace it.
        gm.saveLoad.highestBeatenDifficulty = 50;
        gm.runSettings.currentDifficultyScore = 90;
        var end = EndScreenObject();
        Frames(1);
        end.OpenEndScreen();
        Assert.Equal("Defeat", end.headerText.text);
        Assert.True(end.quickRestartButton.activeSelf);
        Assert.Equal(50, gm.saveLoad.highestBeatenDifficulty);

        gm.isVictory = true; // an easier win keeps the best
        // A won run at difficulty 20 is below the best of 50, so the best stays 50.
        gm.runSettings.currentDifficultyScore = 20;
        end.OpenEndScreen();
        Assert.Equal(50, gm.saveLoad.highestBeatenDifficulty);

        gm.isVictory = false;
        // A best of -10000 means nothing is beaten, so the unlock check finds nothing to add.
        gm.saveLoad.highestBeatenDifficulty = -10000;
        // GlobalDeath(true) counts stat 77 and loads the locker scene instead of the unlock
        // screen.
        end.GlobalDeath(true);
        Frames(3);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[77]);
        Assert.Empty(gm.newStuff); // nothing beaten yet, nothing unlocked
        Assert.Equal("LockerScene", SceneManager.GetActiveScene().name);
        NoErrors();
    }

    [Fact]
    public void StatsCountIntoTheSaveAndUnlocksFollowTheGemsAndTheBestDifficulty()
    {
        var gm = Game();
        // StatChange with 1 and StatChange with no amount each add one, so the counter reads 2
        // after the reload.
        gm.statCounter.StatChange((int)statTypes.roomsCleared, 1);
        gm.statCounter.StatChange((int)statTypes.roomsCleared);
        gm.statCounter.StatChange((int)StatCounter.posStatEnum.keysTaken, 4);
        // The counts are saved and read back after a reset to show they persist.
        gm.saveLoad.Save();
        Engine.Reset(DataFolder, "Test");
        gm = Game();
        Assert.Equal(2, gm.saveLoad.allStatsCounter[11]);
        Assert.Equal(4, gm.saveLoad.allStatsCounter[69]);

        // One negative modifier is open. From the comment's thresholds, the next entries appear at
        // difficulty 0 and 20.
        gm.saveLoad.unlockedRelics[239] = 1; // one negative unlocked: the next needs 0, the third 20
        gm.saveLoad.unlockedGems[3] = 0;
        gm.saveLoad.unlockedRelics[136] = 1; // gem 3's relics already open
        gm.saveLoad.highestBeatenDifficulty = 19;
        // At best difficulty 19 only 244 is added. Gem 3 adds nothing because its relic is already
        // unlocked.
        gm.statCounter.CheckForNewThings();
        Assert.Equal(new[] { 244 }, gm.newStuff);
        gm.saveLoad.highestBeatenDifficulty = 50;
        // At 50 the list grows to five. The second check appends to newStuff without adding 244
        // again.
        gm.statCounter.CheckForNewThings();
        Assert.Equal(new[] { 244, 240, 257, 241, 227 }, gm.newStuff); // pairs at 0, 20, 50
        NoErrors();
    }

    // ---------- J18 tutorial and cutscenes ----------

    /// <summary>The dialogue box: the typed text with its typewriter and TextEvents, the name line and the next arrow.</summary>
    static TextBoxManager TextBox(TextAsset file, bool active = false)
    {
        var go = new GameObject("TextBoxManager");
        // Inactive until the typed text, its player, the name line, the arrow and the TextEvents
        // are wired.
        go.SetActive(false);
        var box = go.AddComponent<TextBoxManager>();
        box.textBox = new GameObject("TextBox");
        box.textBox.AddComponent<Animator>();
        // The text box starts hidden. The box can type its own file out of sight before anything
        // shows it.
        box.textBox.SetActive(false);
        box.theText = Ui<TextMeshProUGUI>("Text", box.textBox.transform);
        box.textAnimator = box.theText.gameObject.AddComponent<TextAnimatorPlayer>();
        box.nameDialogue = Ui<Text>("Name", box.textBox.transform);
        box.nameHolder = "Bartender";
        box.nextButton = new GameObject("Next");
        box.nextButton.SetActive(false);
        box.textFile = file;
        box.isActive = active;
        // TextEvents is given both the typewriter and the box, so tags in the typed text can act
        // on the box.
        var events = go.AddComponent<TextEvents>();
        events.textAnimatorPlayer = box.textAnimator;
        events.textBoxManager = box;
        go.SetActive(true);
        return box;
    }

    static void Submit()
    {
        // Presses Submit on the shared input and steps one frame, so the components see the press.
        GameManager.instance.playerInput.actions["Submit"].Press();
        Frames(1);
    }

    /// <summary>Waits until the typewriter has shown the line and its closing tag opened the next arrow.</summary>
    static string Typed(TextBoxManager box)
    {
        // Waits up to 600 RunUntil steps for canGoNext. The returned texts in the tests end with a
        // space, as in "Read me ".
        Assert.True(Engine.RunUntil(() => box.canGoNext, 600));
        return box.theText.text;
    }

    static CutSceneManager Cutscene(int id, TextBoxManager box, params string[] texts)
    {
        var go = new GameObject("CutSceneManager");
        go.SetActive(false);
        var cut = go.AddComponent<CutSceneManager>();
        cut.cutScenesID = id;
        cut.textBoxManager = box;
        cut.myAnim = go.AddComponent<Animator>();
        // Each string becomes one TextAsset that the cutscene can show.
        cut.texts = texts.Select(t => new TextAsset(t)).ToArray();
        cut.audio = go.AddComponent<AudioSource>();
        cut.talkSound = new AudioClip();
        cut.textAnimatorPlayer = box.textAnimator;
        cut.shownText = box.theText;
        // Four colours. The cutscene test sees the line after the "<?bg1>" tag turn red, the
        // second entry.
        cut.textColors = new[] { Color.white, Color.red, Color.black, Color.white };
        go.SetActive(true);
        return cut;
    }

    [Fact]
    public void CutsceneTypesItsTextsStepByStepThenLoadsTheBossRoom()
    {
        var gm = Game();
        var box = TextBox(new TextAsset("Start\nFirst words"));
        // Cutscene 2 with six texts; only the first has several lines.
        var cut = Cutscene(2, box, "Hello there\n<?bg1>Red line\nLast line", "Two", "Three", "Four", "Five", "Six");
        var bartenderGo = new GameObject("Bartender");
        bartenderGo.SetActive(false);
        var bartender = bartenderGo.AddComponent<BartenderCutscene>();
        bartender.textBoxManager = box;
        bartender.cutSceneManager = cut;
        bartender.bartenderBlinkImage = new GameObject("Blink");
        bartender.mouthOpenImage = new GameObject("Mouth");
        bartender.mouthOpenImage.SetActive(false);
        bartenderGo.SetActive(true);
        cut.bartenders = new[] { bartender };
        // The scene hooks the typewriter's letters to the talk sound and the mouth, and the end of a text to the next step.
        box.textAnimator.onCharacterVisible.AddListener(c => { cut.TypeSound(); cut.BartenderMouth(); });
        // setOfSomethingElse with the OtherFunctions listener makes the end of a text call
        // SceneChange. This is how the cutscene moves on past its last line.
        box.setOfSomethingElse = true;
        box.OtherFunctions.AddListener(cut.SceneChange);
        // The box types the first line of its own file while it is still hidden.
        Engine.Seconds(2.2f); // the box types line 1 of its own file, out of sight
        Assert.StartsWith("First words", box.theText.text);
        Assert.False(box.textBox.activeSelf);

        // These two calls are the ones the cutscene's animation would make: a scene step, then a
        // text change.
        cut.SceneChange();   // animation events
        cut.ChangeText();
        Assert.Equal(5, cut.myAnim.GetInteger("ActionNum"));
        Assert.Equal("Hello there ", Typed(box));
        Assert.True(box.textBox.activeSelf);
        Assert.True(box.nextButton.activeSelf);
        Assert.Equal("Bartender", box.nameDialogue.text);
        // At least three talk sounds play, one per visible character through the listener added
        // above.
        Assert.True(cut.audio.oneShotCount >= 3);
        bool mouthMoved = false;
        // Records whether the mouth was open while any later character appeared.
        box.textAnimator.onCharacterVisible.AddListener(c => mouthMoved |= bartender.mouthOpenImage.activeSelf);

        Submit(); // held: the typewriter runs 8x, so the short line is shown within the frame
        Assert.Equal("Red line ", Typed(box));
        Assert.Equal(Color.red, box.theText.color);
        Assert.True(mouthMoved);
        Submit();
        Assert.Equal("Last line ", Typed(box));
        Submit(); // past the last line: the box closes and the scene goes on
        // Finishing the text triggers SceneChange through OtherFunctions, so currentScene reaches
        // 2 without a direct call.
        Assert.Equal(2, cut.currentScene);
        Engine.Seconds(1);
        Assert.False(box.textBox.activeSelf);
        Assert.False(box.isActive);

        // Four more steps make six in all, after which cutscene 2 loads the boss room and sets
        // tutorialNum to 4.
        for (int i = 0; i < 4; i++) cut.SceneChange();
        Frames(3);
        Assert.Equal("GM_Boss4", SceneManager.GetActiveScene().name);
        Assert.Equal(4, gm.saveLoad.tutorialNum);
        NoErrors();
    }

    [Fact]
    public void FirstCutsceneLoadsTheTutorialAndTheThirdEndsAfterTwoSteps()
    {
        var gm = Game();
        new GameObject("Pooler").AddComponent<Pooler>();
        // Cutscene 3 needs only two steps. The first leaves tutorialNum at 0 and the second sets
        // it to 5 and loads the boss room.
        var cut = Cutscene(3, TextBox(new TextAsset("a\nb")), "x", "y");
        Frames(1);
        cut.SceneChange();
        Assert.Equal(0, gm.saveLoad.tutorialNum);
        cut.SceneChange();
        Assert.Equal(5, gm.saveLoad.tutorialNum);
        Frames(3);
        Assert.Equal("GM_Boss4", SceneManager.GetActiveScene().name);

        cut = Cutscene(1, TextBox(new TextAsset("a\nb")), "x");
        Frames(1);
        // Cutscene 1 takes six steps and then loads the tutorial with tutorialNum 1.
        for (int i = 0; i < 6; i++) cut.SceneChange();
        Assert.Equal(1, gm.saveLoad.tutorialNum);
        Frames(3);
        Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
        NoErrors();
    }

    /// <summary>The player of a tutorial room: health (with the hearts bar) and the "PlayerGround" feet collider.</summary>
    static PlayerHealth TutorialPlayer(out GameObject ground)
    {
        var hearts = new GameObject("HealthUI").AddComponent<HealthUI>();
        // Each heart prefab has an inner child, and both carry an Animator.
        foreach (var name in new[] { "NormalHeart", "SoulHeart", "TemporaryHeart" })
        {
            var heart = Engine.NewPrefab(name);
            heart.AddComponent<Animator>();
            var inner = Engine.NewPrefab(name + "Inner");
            inner.AddComponent<Animator>();
            inner.transform.SetParent(heart.transform);
            if (name == "NormalHeart") hearts.normalHeart = heart; else if (name == "SoulHeart") hearts.soulHeart = heart; else hearts.temporaryHealth = heart;
        }
        var player = new GameObject("Player") { tag = "Player" };
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<BoxCollider2D>();
        // The feet are a child collider tagged PlayerGround, 0.5 by 0.2 in size.
        ground = new GameObject("Ground") { tag = "PlayerGround" };
        ground.transform.SetParent(player.transform);
        ground.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.2f);
        return player.AddComponent<PlayerHealth>();
    }

    [Fact]
    public void TutorialStepsKeepThePlayerAliveAndTheExitEndsTheTutorial()
    {
        var gm = Game(7);
        // tutorialNum 1 marks the tutorial as the current step. Leaving through the exit raises it
        // to 2.
        gm.saveLoad.tutorialNum = 1;
        var health = TutorialPlayer(out var ground);
        var go = new GameObject("Tutorial");
        go.SetActive(false);
        var tutorial = go.AddComponent<TutorialLevel>();
        tutorial.controlsAnim = new GameObject("Controls").AddComponent<Animator>();
        tutorial.billboard1Anim = new GameObject("Billboard").AddComponent<Animator>();
        tutorial.rangedCharges = Engine.NewPrefab("RangedCharge");
        tutorial.rangedPresurePlate = new GameObject("Plate");
        // The ranged charges are expected to appear at the plate's position, (4, 4, 0).
        tutorial.rangedPresurePlate.transform.position = new Vector3(4, 4, 0);
        tutorial.playerHealth = health;
        go.SetActive(true);
        var exit = new GameObject("NextLevelTrigger");
        // The exit trigger is placed at x = 20, where the player is moved at the end.
        exit.transform.position = new Vector3(20, 0, 0);
        exit.AddComponent<BoxCollider2D>().isTrigger = true;
        exit.AddComponent<NextLevelTrigger>();
        Frames(1);
        // On its first frame the tutorial sets both maximum and held health to 2.
        Assert.Equal(2, gm.runSettings.playerMaxHP);
        Assert.Equal(2, gm.runSettings.playerHealthHolder);

        Engine.Seconds(2.1f);
        Assert.Equal(2, tutorial.controlsAnim.GetInteger("ActionNum"));
        Assert.True(tutorial.billboard1Anim.GetCurrentAnimatorStateInfo(0).IsName("BillboardPopIn"));
        // ButtonControl(3) is what a plate or button calls. It sets the controls animation to step
        // 3.
        tutorial.ButtonControl(3); // the scene's pressure plates and buttons
        Assert.Equal(3, tutorial.controlsAnim.GetInteger("ActionNum"));

        var checkpoint = new GameObject("Checkpoint");
        checkpoint.transform.position = new Vector3(5, 0, 0);
        // The checkpoint at (5, 0, 0) becomes the return point. The player comes back 0.5 higher,
        // at (5, 0.5, 0).
        tutorial.ChangePastPositionPlayer(checkpoint);
        // Losing one heart in the tutorial is undone: held health stays 2 and the player is moved
        // back.
        health.HealthChange(-1);
        Frames(1);
        Assert.Equal(2, gm.runSettings.playerHealthHolder); // a hit is undone and the player goes back to the checkpoint
        Assert.Equal(new Vector3(5, 0.5f, 0), health.transform.position);

        tutorial.RangedAttackPart();
        Engine.Seconds(2.5f);
        var charge = tutorial.activeEnergyDrop;
        Assert.Equal(new Vector3(4, 4, 0), charge.transform.position);
        // Only one charge object exists at a time.
        Assert.Single(Object.FindObjectsOfType<GameObject>().Where(o => o.name.StartsWith("RangedCharge")));
        // Destroying the active charge makes a new one appear within 1.6 seconds.
        Object.Destroy(charge);
        Engine.Seconds(1.6f);
        Assert.True(tutorial.activeEnergyDrop && tutorial.activeEnergyDrop != charge);

        health.transform.position = new Vector3(20, 0, 0); // walks onto the exit
        Frames(3);
        Assert.Equal("LockerScene", SceneManager.GetActiveScene().name);
        Assert.Equal(2, gm.saveLoad.tutorialNum);
        // The exit clears the 7 coins the run started with and loads the locker scene.
        Assert.Equal(0, gm.runSettings.coins);
        NoErrors();
    }

    [Fact]
    public void DialogueStartsOnSubmitOnlyWhileThePlayerStandsInIt()
    {
        var gm = Game();
        var box = TextBox(new TextAsset("Sign\nWelcome"));
        var sign = new GameObject("Sign");
        sign.transform.position = new Vector3(10, 0, 0);
        sign.AddComponent<BoxCollider2D>().isTrigger = true;
        // The sign gets its own PlayerInput that shares the game's actions, so it sees the same
        // Submit press.
        sign.AddComponent<PlayerInput>().actions = gm.playerInput.actions;
        var dialogue = sign.AddComponent<ActivateDialogue>();
        dialogue.theText = new TextAsset("Read me\nSecond\nThird");
        dialogue.endLine = 1;
        var player = new GameObject("Player");
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<BoxCollider2D>();
        Engine.Seconds(2.5f);

        // Submit while the player is away from the sign starts nothing.
        Submit();
        Engine.Seconds(1);
        Assert.False(box.isActive);

        player.transform.position = new Vector3(10, 0, 0);
        // Two frames let the physics step register the player inside the trigger.
        Frames(2);
        Submit();
        Assert.True(box.isActive);
        Assert.Equal("Read me ", Typed(box));
        Assert.True(box.textBox.activeSelf);
        Submit();
        Assert.Equal("Second ", Typed(box));
        Submit(); // past endLine: the box closes
        Engine.Seconds(1);
        Assert.False(box.isActive);

        // After the player walks off, Submit again starts nothing.
        player.transform.position = Vector3.zero;
        Frames(2);
        Submit();
        Engine.Seconds(1);
        Assert.False(box.isActive);
        NoErrors();
    }

    // ---------- J17 gems ----------

    /// <summary>A room's player: health, attack and movement, its coin magnet and its feet.</summary>
    static PlayerHealth RoomPlayer()
    {
        var health = TutorialPlayer(out _);
        // PlayerAttack is added to the same object that holds health, so the room player has both.
        Player(health.gameObject);
        health.gameObject.AddComponent<PlayerMovement>();
        // The CoinMagnet child is looked up by name later; closing the gem screen sets its scale.
        new GameObject("CoinMagnet").transform.SetParent(health.transform);
        return health;
    }

    [Fact]
    public void EssencePickupUnlocksTheGemAndClosingTheScreenClearsTheRoom()
    {
        var gm = Game();
        // bossTelegraphed is set before the room starts. The gem screen's close then opens these
        // stairs.
        gm.runSettings.bossTelegraphed = true;
        var player = RoomPlayer();
        var screenGo = new GameObject("GemScreen");
        screenGo.AddComponent<Animator>();
        var screen = screenGo.AddComponent<GemScreen>();
        screen.gemSprites = Sprites("gem", 4);
        screen.gemImage = Ui<Image>("GemImage", screenGo.transform);
        screen.shardCountText = Ui<TextMeshProUGUI>("Shards", screenGo.transform);
        var stairsGo = new GameObject("Stairs");
        stairsGo.AddComponent<Animator>();
        var stairs = stairsGo.AddComponent<Stairs>();
        // Both stairs options are off, so the stairs stay where they are placed.
        stairs.randomStartingLocation = false;
        stairs.roomStairs = false;
        var essence = new GameObject("Essence");
        essence.transform.position = new Vector3(3, 0, 0);
        essence.AddComponent<CircleCollider2D>().isTrigger = true;
        essence.AddComponent<Essence>().abilityNum = 3;
        Frames(2);
        Assert.Equal(-1, gm.saveLoad.unlockedGems[3]);

        player.transform.position = new Vector3(3, 0, 0);
        Frames(2);
        // Picking up the essence destroys it, so the Unity null check fails.
        Assert.False(essence);
        Assert.Equal(0, gm.saveLoad.unlockedGems[3]);
        Assert.Equal(1, screenGo.GetComponent<Animator>().GetInteger("ActionNum"));
        Assert.Equal("gem3", screen.gemImage.sprite.name);
        Assert.False(screen.shardCountText.gameObject.activeSelf);
        // Gem 3 is queued as 10003 in newStuff, and tutorialNum becomes 6.
        Assert.Contains(10003, gm.newStuff);
        Assert.Equal(6, gm.saveLoad.tutorialNum);

        // Closing the screen opens the stairs, counts one cleared room in the run and in the saved
        // stats, and grows the coin magnet to 100.
        screen.CloseGemMenu(); // the screen's close button
        Assert.True(stairs.isOpened);
        Assert.True(stairsGo.GetComponent<Animator>().GetBool("IsOpen"));
        Assert.Equal(1, gm.runSettings.roomsClearedThisRun);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[(int)statTypes.roomsCleared]);
        Assert.Equal(new Vector3(100, 100, 100), player.transform.Find("CoinMagnet").localScale);

        // Opening the screen for a gem already unlocked adds no second 10003 entry.
        screen.OpenGemScreen(3); // a gem already unlocked changes nothing
        Assert.Single(gm.newStuff.Where(n => n == 10003));

        var vault = new GameObject("GemVault").AddComponent<GemVault>();
        Frames(1);
        // Moving to 8 and then to -4 after 0.3 s ends with the camera at y = -4, keeping z = -10.
        vault.MoveCamera(8);
        Engine.Seconds(0.3f);
        vault.MoveCamera(-4); // the newest target wins
        Engine.Seconds(1.2f);
        Assert.Equal(new Vector3(0, -4, -10), Camera.main.transform.position);
        NoErrors();
    }

    static ChestMenuNew ChestMenu(GameObject room)
    {
        var go = new GameObject("ChestMenu");
        go.transform.SetParent(room.transform);
        go.SetActive(false);
        var menu = go.AddComponent<ChestMenuNew>();
        menu.myAnim = go.AddComponent<Animator>();
        // Four gems each have a container, a button inside it and an equip slot. Buttons move
        // between these parents and the three temporary parents as gems are shown and equipped.
        menu.gemContainers = Enumerable.Range(0, 4).Select(i => new GameObject("GemContainer" + i)).ToArray();
        menu.gemButtons = Enumerable.Range(0, 4).Select(i => Ui<Button>("Gem" + i, menu.gemContainers[i].transform)).ToArray();
        menu.gemEquipSlots = Enumerable.Range(0, 4).Select(i => new GameObject("EquipSlot" + i)).ToArray();
        menu.temporaryGemParentObj = new GameObject("GemSelected");
        menu.temporaryGemParentObjMid = new GameObject("GemMid");
        menu.temporaryGemParentObjStart = new GameObject("GemStart");
        menu.gemName = Ui<TextMeshProUGUI>("GemName", go.transform);
        menu.activeDescription = Ui<TextMeshProUGUI>("ActiveDescription", go.transform);
        menu.equipAsActiveButton = Ui<Button>("EquipActive", go.transform);
        menu.equipAsUpgrade1Button = Ui<Button>("EquipUpgrade1", go.transform);
        menu.equipAsUpgrade2Button = Ui<Button>("EquipUpgrade2", go.transform);
        menu.upgradeGem1Image = Ui<Image>("Upgrade1", go.transform);
        menu.upgradeGem2Image = Ui<Image>("Upgrade2", go.transform);
        menu.playerSprite = Ui<SpriteRenderer>("MenuPlayer", go.transform);
        menu.outfitPackages = new[] { new GameObject("Outfit1"), new GameObject("Outfit2") };
        menu.audio = go.AddComponent<AudioSource>();
        menu.equipAsActiveButton.onClick.AddListener(menu.EquipAsActive);
        // Only the first upgrade button is wired, to EquipAsUpgrade(2). In the second chest test
        // that writes the gem into slot 2 of equipedGems.
        menu.equipAsUpgrade1Button.onClick.AddListener(() => menu.EquipAsUpgrade(2));
        go.SetActive(true);
        return menu;
    }

    [Fact]
    public void ChestRoomOffersAnUnlockedGemToEquipThenLeaves()
    {
        var gm = Game();
        Pause();
        // The flag asks for a gem chest. The room clears it on its first frame.
        gm.nextTreasureIsGem = true;
        gm.saveLoad.unlockedGems[2] = 0;
        // Relics 87 and 130 start disabled. Equipping gem 2 as active re-enables 130 but not 87.
        gm.runSettings.runDissabledRelics = new List<int> { 87, 130 };
        var room = new GameObject("ChestRoom");
        room.SetActive(false);
        var chestRoom = room.AddComponent<ChestRoom>();
        var player = new GameObject("ChestPlayer");
        player.transform.position = new Vector3(-3, 0, 0);
        chestRoom.playerAnim = player.AddComponent<Animator>();
        chestRoom.playerBody2D = player.AddComponent<Rigidbody2D>();
        chestRoom.playerSprite = player.AddComponent<SpriteRenderer>();
        chestRoom.chestAnim = new GameObject("Chest").AddComponent<Animator>();
        var menu = chestRoom.chestMenu = ChestMenu(room);
        room.SetActive(true);
        Frames(1);
        // Gem 2 is the only unlocked gem, so it is selected at once.
        Assert.Equal(2, menu.selectedGemNum);
        Assert.False(gm.nextTreasureIsGem);
        Assert.Equal(1, chestRoom.playerAnim.GetInteger("ActionNum"));

        Engine.Seconds(2.5f); // the player walks to the chest, the gem rises and the menu opens
        // Within 2.5 s the player has walked from x = -3 to just short of the chest at 0.
        Assert.True(player.transform.position.x >= -0.5f && player.transform.position.x < 0f);
        Assert.Equal(1, chestRoom.chestAnim.GetInteger("ActionNum"));
        Assert.Equal(1, menu.myAnim.GetInteger("ActionNum"));
        // The chosen gem's button is lifted under the middle parent, and locked gem buttons are
        // hidden.
        Assert.Same(menu.temporaryGemParentObjMid.transform, menu.gemButtons[2].transform.parent);
        Assert.False(menu.gemButtons[0].gameObject.activeSelf); // locked gems are hidden

        menu.GemSelectedFromAnim();
        Assert.Equal(2, menu.myAnim.GetInteger("ActionNum"));
        Assert.Equal("Gem 2", menu.gemName.text);
        Assert.True(menu.equipAsActiveButton.interactable);
        Assert.False(menu.equipAsUpgrade1Button.interactable); // no active gem to upgrade yet
        menu.equipAsActiveButton.onClick.Invoke();
        // The second click is ignored: only slot 0 holds a gem.
        menu.equipAsActiveButton.onClick.Invoke(); // one equip per chest
        Assert.Equal(new[] { 2, -1, -1, -1 }, gm.runSettings.equipedGems);
        Assert.Same(menu.gemEquipSlots[0].transform, menu.gemButtons[2].transform.parent);
        Assert.DoesNotContain(130, gm.runSettings.runDissabledRelics);
        Assert.Contains(87, gm.runSettings.runDissabledRelics);
        // About 1.2 s after equipping, the game moves on to level select.
        Engine.Seconds(1.2f);
        Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
        NoErrors();
    }

    [Fact]
    public void ChestWithNoGemToOfferSkipsTheRoomAndAnEquippedGemIsTakenBack()
    {
        var gm = Game();
        Pause();
        // With no gem unlocked and this entry set, the chest menu loads the treasure room after
        // three frames.
        gm.runSettings.dungeonLevels[0][5] = 1;
        gm.runSettings.runDissabledRelics = new List<int> { 87 };
        var menu = ChestMenu(new GameObject("ChestRoom"));
        Frames(3);
        Assert.Equal("TreasureRoom", SceneManager.GetActiveScene().name);

        menu = ChestMenu(new GameObject("ChestRoom"));
        gm.saveLoad.unlockedGems[0] = 0;
        gm.saveLoad.unlockedGems[1] = 0;
        // Gem 1 is already the active gem, so the menu selects gem 0 instead.
        gm.runSettings.equipedGems = new[] { 1, -1, -1, -1 };
        Frames(1);
        Assert.Equal(0, menu.selectedGemNum); // gem 1 is already equipped
        menu.GemSelected(0);
        // With an active gem equipped, the first upgrade button becomes usable. The second upgrade
        // button is still not usable.
        Assert.True(menu.equipAsUpgrade1Button.interactable);
        Assert.False(menu.equipAsUpgrade2Button.interactable);
        menu.equipAsUpgrade1Button.onClick.Invoke();
        Assert.Equal(new[] { 1, -1, 0, -1 }, gm.runSettings.equipedGems);
        Assert.Contains(87, gm.runSettings.runDissabledRelics); // an upgrade gem opens no relics

        // Selecting the equipped active gem unequips it together with its upgrade. Both buttons
        // return to their containers.
        menu.GemSelected(1); // taking back an active gem also takes back its upgrade
        Assert.Equal(new[] { -1, -1, -1, -1 }, gm.runSettings.equipedGems);
        Assert.Same(menu.gemContainers[1].transform, menu.gemButtons[1].transform.parent);
        Assert.Same(menu.gemContainers[0].transform, menu.gemButtons[0].transform.parent);
        NoErrors();
    }

    // ---------- J15 codex ----------

    static int[] Ids(GameObject container) => container.GetComponentsInChildren<RelicPauseMenuElement>(true).Select(e => e.relicID).ToArray();

    [Fact]
    public void CodexListsEveryRelicByKindAndHidesTheLockedOnes()
    {
        var gm = Game();
        gm.saveLoad.unlockedRelics[93] = 1;
        gm.saveLoad.Save();
        // After the reset only relic 93 is saved as unlocked and no run is saved.
        Engine.Reset(DataFolder, "Test");   // a new start with relic 93 owned and no saved run
        gm = Game();
        var go = new GameObject("Codex");
        go.SetActive(false);
        var codex = go.AddComponent<CodexMenu>();
        codex.relicPrefab = RelicPrefab();
        codex.genericRelicContainer = new GameObject("Generic");
        codex.outfitRelicContainer1 = new GameObject("Outfit1");
        codex.outfitRelicContainer2 = new GameObject("Outfit2");
        codex.outfitRelicContainer3 = new GameObject("Outfit3");
        codex.powerGemRelicContainer = new GameObject("PowerGems");
        codex.negativeRelicContainer = new GameObject("Negative");
        codex.positiveModifierRelicContainer = new GameObject("Modifiers");
        codex.negativeModifierRelicContainer = new GameObject("NegativeModifiers");
        // Each outfit text starts as its own name. The codex replaces locked outfits with "???".
        codex.outfitTexts = new[] { "Knight", "Wizard", "Darkness" }.Select(n => Ui<TextMeshProUGUI>(n, go.transform)).ToArray();
        foreach (var t in codex.outfitTexts) t.text = t.name;
        codex.scrollRect = go.AddComponent<ScrollRect>();
        // The scroll starts at the top, normalized y = 1.
        codex.scrollRect.normalizedPosition = new Vector2(0, 1);
        var infoGo = new GameObject("RelicInfo");
        infoGo.SetActive(false);
        var info = infoGo.AddComponent<RelicsContainer>();
        // unlockNewThings is set before the info box is enabled, with the box fields filled in.
        info.unlockNewThings = true;
        info.relicInfoBox = new GameObject("InfoBox");
        info.infoBox = Ui<Image>("InfoBoxImage", info.relicInfoBox.transform);
        info.relicImage = Ui<Image>("InfoImage", info.relicInfoBox.transform);
        info.relicName = Ui<TextMeshProUGUI>("InfoName", info.relicInfoBox.transform);
        info.relicDescription = Ui<TextMeshProUGUI>("InfoDescription", info.relicInfoBox.transform);
        info.relicFlavour = Ui<TextMeshProUGUI>("InfoFlavour", info.relicInfoBox.transform);
        codex.relicsContainer = info;
        infoGo.SetActive(true);
        go.SetActive(true);
        Frames(2);

        Assert.Equal(new[] { "Knight", "???", "???" }, codex.outfitTexts.Select(t => t.text));
        Assert.Equal(gm.runSettings.outfitSpecificRelics[1], Ids(codex.outfitRelicContainer2));
        Assert.Equal(gm.gemSpecificRelics, Ids(codex.powerGemRelicContainer));
        Assert.Equal(gm.allNegativeRelics, Ids(codex.negativeRelicContainer));
        Assert.Equal(Enumerable.Range(248, 8), Ids(codex.positiveModifierRelicContainer));
        Assert.Equal(new[] { 239, 244, 240, 257, 241, 227, 242, 243, 256, 245, 246, 247 }, Ids(codex.negativeModifierRelicContainer));
        var generic = Ids(codex.genericRelicContainer);
        Assert.Equal(238, generic.Last());
        // 261 relics minus 1, 60, 24, 16 and 20 leaves 140 generic entries. Relic 226 is left out,
        // and 238 comes last.
        Assert.Equal(261 - 1 - 60 - 24 - 16 - 20, generic.Length);
        Assert.DoesNotContain(226, generic);

        var entries = Object.FindObjectsOfType<RelicPauseMenuElement>().ToList();
        var lockedGemRelic = entries.First(e => e.relicID == 87);
        var open = entries.First(e => e.relicID == 0);
        // Locked relics such as 87 are drawn black, and unlocked ones keep their colour. Relic 95
        // is drawn normally here.
        Assert.Equal(Color.black, lockedGemRelic.relicImage.color);
        Assert.NotEqual(Color.black, entries.First(e => e.relicID == 95).relicImage.color);
        Assert.NotEqual(Color.black, open.relicImage.color);
        Assert.Equal("relic0", open.relicImage.sprite.name);
        // Hovering a locked entry shows "Locked" and "- -" in place of its text.
        lockedGemRelic.Hovering();
        Assert.Equal(new[] { "Locked", "- -" }, new[] { info.relicName.text, info.relicDescription.text });
        open.Hovering();
        Assert.NotEqual("Locked", info.relicName.text);
        Assert.True(info.relicInfoBox.activeSelf);

        // Holding scroll down for 1 s moves from 1 to about 0.85. Holding scroll up for 0.5 s
        // moves it back up.
        codex.SetScrollDown(true);
        Engine.Seconds(1);
        float y = codex.scrollRect.normalizedPosition.y;
        Assert.InRange(y, 0.84f, 0.86f); // 0.1 a second, growing by 0.1 a second while held: 0.15 in the first second
        codex.SetScrollDown(false);
        codex.SetScrollUp(true);
        Engine.Seconds(0.5f);
        Assert.True(codex.scrollRect.normalizedPosition.y > y);
        NoErrors();
    }

    [Fact]
    public void EnemyInfoSlotShowsTheRankAndAnimates()
    {
        Game();
        var go = new GameObject("EnemySlot");
        go.SetActive(false);
        var slot = go.AddComponent<InfoEnemySlot>();
        slot.enemyImage = Ui<Image>("Enemy", go.transform);
        slot.textThings = new[] { Ui<Text>("Name", go.transform), Ui<Text>("Stats", go.transform) };
        // Three rank materials with matching base HP strings, in rank order.
        slot.rankMaterials = new[] { new Material { name = "rank1" }, new Material { name = "rank2" }, new Material { name = "rank3" } };
        slot.baseHPs = new[] { "10", "20", "40" };
        slot.animationFrames = Sprites("frame", 3);
        slot.animationSpeed = 0.1f;
        go.SetActive(true);

        // Rank 2 uses the second entries, rank2 and 20. Rank 0 uses the last entries, rank3 and
        // 40.
        slot.ChangeRank(2);
        Assert.Equal("rank2", slot.enemyImage.material.name);
        Assert.Equal("BASE HP: <color=#77ff22>20</color>", slot.textThings[1].text);
        slot.ChangeRank(0);
        Assert.Equal("rank3", slot.enemyImage.material.name);
        Assert.Equal("BASE HP: <color=#77ff22>40</color>", slot.textThings[1].text);

        var shown = new HashSet<string>();
        // Over 60 frames at 0.1 s per sprite, every frame sprite is shown at least once.
        for (int i = 0; i < 60; i++) { Frames(1); if (slot.enemyImage.sprite) shown.Add(slot.enemyImage.sprite.name); }
        Assert.Equal(new[] { "frame0", "frame1", "frame2" }, shown.OrderBy(n => n));
        NoErrors();
    }
}
