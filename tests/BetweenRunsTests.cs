// J9 save and load, J10 locker room, J11 run modifiers, J12 upgrade room, J13 level select: the rooms between runs, set up
// as their scenes hold them and stepped through the stand-in engine's frames.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class BetweenRunsTests : EngineTest
{
    // ---------- J9 save and load ----------

    [Fact]
    public void SavedProgressAndRunAreFoundAgainByAFreshGameManager()
    {
        // The manager runs one frame before any save field is set, so the values below override
        // what it loaded or created.
        var gm = Manager();
        Frames(1);
        var save = gm.saveLoad;
        // The fields cover each kind of save data: plain ints, an array slot, a cell [2, 5] of a
        // two-dimensional array, a bool array and a string. Each is read back after the reset to
        // show it survives the round trip.
        save.tutorialNum = 3;
        save.dayNumber = 12;
        save.highestBeatenDifficulty = 75;
        save.unlockedOutfits[1] = true;
        save.outfitQuests[2, 5] = 44;
        save.allStatsCounter[79] = 9;
        save.enabledModifiers[239] = true;
        save.twitchUsername = "viewer";
        // SetNewRunSettings(true) starts a run. A seven-int floor row, relic 5, coins and two
        // costs are then written by SaveRunSettings, and the progress by save.Save; both save.json
        // and run.json must exist.
        gm.SetNewRunSettings(true);
        gm.runSettings.dungeonLevels.Add(new[] { 0, 4, 4, 1, 0, 0, 1 });
        gm.runSettings.currentRelics.Add(5);
        gm.runSettings.coins = 33;
        gm.runSettings.currentBarRefreshCost = 50;
        gm.runSettings.currentBarDebuffRemoveCost = 80;
        gm.runSettings.SaveRunSettings();
        save.Save();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "save.json")));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "run.json")));

        // Engine.Reset is given the same DataFolder, so the new Manager() has to find everything
        // above in those two files.
        Engine.Reset(DataFolder, "Test");
        var fresh = Manager().saveLoad;
        Assert.Equal(3, fresh.tutorialNum);
        Assert.Equal(12, fresh.dayNumber);
        Assert.Equal(75, fresh.highestBeatenDifficulty);
        Assert.True(fresh.unlockedOutfits[1]);
        Assert.Equal(44, fresh.outfitQuests[2, 5]);
        Assert.Equal(9, fresh.allStatsCounter[79]);
        Assert.True(fresh.enabledModifiers[239]);
        Assert.Equal("viewer", fresh.twitchUsername);
        Assert.True(fresh.hasSavedRun);
        var run = GameManager.instance.runSettings;
        Assert.Equal(new[] { 0, 4, 4, 1, 0, 0, 1 }, run.dungeonLevels.Single());
        // Relic 239 is never added to the run here, yet the loaded run is expected to hold it next
        // to 5. The only other source for it above is enabledModifiers[239] being saved as true.
        Assert.Contains(239, run.currentRelics);
        Assert.Contains(5, run.currentRelics);
        Assert.Equal(33, run.coins);
        Assert.Equal(50, run.currentBarRefreshCost);
        Assert.Equal(80, run.currentBarDebuffRemoveCost);
    }

    [Fact]
    public void NewSaveKeepsLaterRelicsLockedAndDeleteSaveStartsOver()
    {
        var save = Manager().saveLoad;
        Frames(1);
        // A new save is expected to unlock relic 2 but not 7, 55, 87 or 248. It unlocks only the
        // first outfit and room types 0 to 2, and leaves the first gem slot at -1.
        Assert.Equal(0, save.unlockedRelics[248]);
        Assert.Equal(0, save.unlockedRelics[87]);
        Assert.Equal(0, save.unlockedRelics[55]);
        Assert.Equal(0, save.unlockedRelics[7]);
        Assert.Equal(1, save.unlockedRelics[2]);
        Assert.Equal(new[] { true, false }, save.unlockedOutfits.Take(2));
        Assert.Equal(new[] { 1, 1, 1, 0 }, save.unlockedRoomTypes.Take(4));
        Assert.Equal(-1, save.unlockedGems[0]);
        // With no run file yet, LoadPlayer gives null and logs that the run save was not found.
        Assert.Null(save.LoadPlayer());
        Assert.True(Logged("Run save file not found"));

        save.tutorialNum = 2;
        save.Save();
        GameManager.instance.SetNewRunSettings(true);
        // DeleteSave must remove every .json file, the run included. After the reset, the tutorial
        // is back at 0 and no run is saved.
        save.DeleteSave();
        Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "*.json"));
        Engine.Reset(DataFolder, "Test");
        var fresh = Manager().saveLoad;
        Assert.Equal(0, fresh.tutorialNum);
        Assert.False(fresh.hasSavedRun);
    }

    // ---------- J10 locker room, J11 run modifiers ----------

    [Fact]
    public void LockerRoomShowsQuestsChoosesOutfitSellsRelicsForStarsAndStartsTheRun()
    {
        var gm = Manager();
        gm.saveLoad.unlockedOutfits[1] = true;
        gm.saveLoad.outfitKills[1] = 300;
        gm.saveLoad.dayNumber = 4;
        gm.saveLoad.unlockedRelics[6] = 0;                            // one common short of the shop's four
        // RunUntil waits for the room's entry to finish (somethingIsHappening false) before any
        // input is sent.
        var locker = NewLockerRoom();
        Assert.True(Engine.RunUntil(() => !locker.room.somethingIsHappening));
        Assert.Equal("Day 4", locker.room.dayCounter.text);
        Assert.True(locker.player.transform.position.x >= -1.5f);
        // Outfit 2 is not unlocked, so its image is black. Selecting it shows ??? as the name and
        // disables the down button, since it is the last of the three.
        Assert.Equal(Color.black, locker.room.outfitImages[2].color);
        Assert.Equal("Outfits.Name0", locker.room.nameText.text);

        // Two presses of Move down go from outfit 0 to outfit 2. Submit on a locked outfit plays
        // the negative clip and leaves the day at 4.
        Press("Move", new Vector2(0, -1));
        Press("Move", new Vector2(0, -1));
        Assert.Equal(2, locker.room.currentSelection);
        Assert.Equal("- ??? -", locker.room.nameText.text);
        Assert.False(locker.room.buttonDown.interactable);
        Press("Submit");
        Assert.Same(locker.negative, locker.audio.lastOneShot);
        Assert.Equal(4, gm.saveLoad.dayNumber);

        // Move up lands on outfit 1, unlocked with 300 kills. After 1.2 seconds its three quest
        // rows show 100, 250 and 300 against goals 100, 250 and 500: the first two are met with
        // full stars, and the third is at 300 of 500 with an empty star.
        Press("Move", new Vector2(0, 1));
        Assert.Equal("Outfits.Name1", locker.room.nameText.text);
        Engine.Seconds(1.2f);
        var rows = locker.room.questsWrapper.GetComponentsInChildren<QuestItem>();
        Assert.Equal(3, rows.Length);
        Assert.Equal(new[] { 100f, 250f, 300f }, rows.Select(r => r.levelSlider.value));
        Assert.Equal(new[] { 100f, 250f, 500f }, rows.Select(r => r.levelSlider.maxValue));
        Assert.Equal("300", rows[2].questProgressText.text);
        Assert.Equal(new[] { locker.full, locker.full, locker.empty }, rows.Select(r => r.startImage.sprite));
        // The [[num]] in outfitSpecificQuestNames2[2] is replaced by that row's goal, 500.
        Assert.Equal("Quest 1 goal 500", rows[2].questNameText.text);

        // Confirming outfit 1 advances the day from 4 to 5, gives the player sprite outfit 1's
        // material and shows the first package. It sets 10 extra energy and opens the shop with 2
        // stars.
        Press("Submit");
        Assert.Equal(5, gm.saveLoad.dayNumber);
        Assert.Equal(1, gm.runSettings.selectedOutfitNum);
        Assert.Same(gm.playerMaterials[1], locker.room.playerSprite.sharedMaterial);
        Assert.True(locker.room.outfitPackages[0].activeSelf);
        Assert.Equal(10, gm.runSettings.extraMaxEnergy);
        Assert.Equal("Stars left: 2", locker.room.starsCountText.text);
        // Relic 6 is locked, so exactly one of the first ten slots is expected to show
        // notAvailableBig; buying that slot plays the negative clip.
        int empty = Enumerable.Range(0, 10).Single(i => locker.room.itemImages[i].sprite == locker.room.notAvailableBig);
        locker.room.BuyItem(empty);
        Assert.Same(locker.negative, locker.audio.lastOneShot);

        // Relics 16 and 17 have rarity 0.25 in ShopRarities. Buying one with 2 stars is refused
        // with the negative clip, and the star count stays at 2.
        int rare = Enumerable.Range(0, 10).First(i => locker.room.itemImages[i].sprite.name == "relic16" || locker.room.itemImages[i].sprite.name == "relic17");
        locker.room.BuyItem(rare);
        Assert.Same(locker.negative, locker.audio.lastOneShot);
        Assert.Equal("Stars left: 2", locker.room.starsCountText.text);
        // Relics 2, 3, 4 and 6 have rarity 2 in ShopRarities, and selecting one shows a price of
        // 1. Substring(5) drops the five letters of relic from the sprite name, so relic4 gives 4.
        int common = Enumerable.Range(0, 10).First(i => new[] { "relic2", "relic3", "relic4", "relic6" }.Contains(locker.room.itemImages[i].sprite.name));
        int commonRelic = int.Parse(locker.room.itemImages[common].sprite.name.Substring(5));
        locker.room.ItemSelected(common);
        Assert.Equal("1", locker.room.priceText.text);
        Assert.Contains("RelicNames.ID" + commonRelic.ToString("000"), locker.room.infoText.text);
        // Buying spends one star, adds the relic to the run, shows Sold out and puts
        // notAvailableBig in the slot. A second buy of the same slot spends nothing.
        locker.room.BuyItem(common);
        Assert.Equal("Stars left: 1", locker.room.starsCountText.text);
        Assert.Contains(commonRelic, gm.runSettings.currentRelics);
        Assert.Equal("Sold out", locker.room.infoText.text);
        Assert.Same(locker.room.notAvailableBig, locker.room.itemImages[common].sprite);
        locker.room.BuyItem(common);
        Assert.Equal("Stars left: 1", locker.room.starsCountText.text);
        // Slot 11 lies past the ten relic slots and buys an outfit upgrade. Outfit 1's counter
        // reads 1/3 and the last star is spent.
        locker.room.BuyItem(11);
        Assert.Equal("1/3", locker.room.outfitExtraUpgradesCounter[1].text);
        Assert.Equal("Stars left: 0", locker.room.starsCountText.text);

        // ConfirmRelics must reach LevelSelect within 300 frames and save a run holding outfit 1
        // and the bought relic. extraMaxEnergy is then 14, up from the 10 seen after the outfit
        // was confirmed.
        locker.room.ConfirmRelics();
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "LevelSelect", 300));
        Assert.True(gm.saveLoad.hasSavedRun);
        var saved = gm.saveLoad.LoadPlayer();
        Assert.Equal(1, saved.selectedOutfitNum);
        Assert.Contains(commonRelic, saved.currentRelics);
        Assert.Equal(14, gm.runSettings.extraMaxEnergy);

        // A PlayerOutfit created in the next scene takes its material and package from the run's
        // selected outfit 1, and the second package stays off.
        var outfit = NewPlayerOutfit();
        Frames(1);
        Assert.Same(gm.playerMaterials[1], outfit.playerSprites[0].sharedMaterial);
        Assert.True(outfit.outfitPackages[0].activeSelf);
        Assert.False(outfit.outfitPackages[1].activeSelf);
    }

    [Fact]
    public void WithoutStarsTheShopIsSkippedAndCancelLeavesForTheTitle()
    {
        var gm = Manager();
        var locker = NewLockerRoom();
        Assert.True(Engine.RunUntil(() => !locker.room.somethingIsHappening));
        // With no stars the shop is skipped: the arrows stay hidden, the stars animator keeps
        // ActionNum 0 and LevelSelect loads. Relic 248 is put in runDissabledRelics.
        Press("Submit");
        Assert.False(locker.room.arrows.activeSelf);
        Assert.Equal(0, locker.room.starsAnim.GetInteger("ActionNum"));
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "LevelSelect", 300));
        Assert.Equal(1, gm.saveLoad.dayNumber);
        Assert.Contains(248, gm.runSettings.runDissabledRelics);

        // A second locker room in the same run: Cancel must leave for WelcomeScreen within 10
        // frames.
        var second = NewLockerRoom();
        Assert.True(Engine.RunUntil(() => !second.room.somethingIsHappening));
        Press("Cancel");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "WelcomeScreen", 10));
    }

    [Fact]
    public void ModifierMenuTogglesUnlockedModifiersScoresThemAndRefusesLockedOnes()
    {
        var gm = Manager();
        // Modifiers 239 and 248 are unlocked, while 240 is enabled but still locked; the menu is
        // expected to switch 240 off when it opens.
        gm.saveLoad.unlockedRelics[239] = 1;
        gm.saveLoad.unlockedRelics[248] = 1;
        gm.saveLoad.enabledModifiers[240] = true;
        gm.saveLoad.highestBeatenDifficulty = 40;
        var locker = NewLockerRoom();
        // With unlocked modifiers, the room is expected to open the modifier menu by itself, so
        // RunUntil waits for modifierMenuOpened rather than for the entry to end.
        Assert.True(Engine.RunUntil(() => locker.room.modifierMenuOpened));
        var menu = locker.modifiers;
        Assert.True(locker.room.modifierSign.activeSelf);
        Assert.Equal("Best difficulty: 40", menu.difHighScore.text);
        Assert.Equal("Difficulty: 0", menu.currentDifScore.text);
        Assert.False(gm.saveLoad.enabledModifiers[240]);
        // Twenty toggles are expected. Locked 240 hides its score as ??, and 239 shows 100 from
        // modifierDifficultyScores.
        Assert.Equal(20, menu.modifierToggles.Count);
        var toggle = menu.modifierToggles.ToDictionary(t => t.modifierID);
        Assert.Equal("??", toggle[240].scoreText.text);
        Assert.Equal("100", toggle[239].scoreText.text);

        // Scores add up: 239 (100) plus 248 (-10) is 90. Clicking 248 again removes it, giving
        // 100. Clicking locked 240 plays negativeAudio and leaves it off.
        toggle[239].PointerClick();
        toggle[248].PointerClick();
        Assert.Equal("Difficulty: 90", menu.currentDifScore.text);
        Assert.True(gm.runSettings.anyPositiveModifierEnabled);
        Assert.Equal(Color.white, toggle[239].scoreText.color);
        toggle[248].PointerClick();
        toggle[240].PointerClick();
        Assert.Same(menu.negativeAudio, menu.audio.lastOneShot);
        Assert.False(gm.saveLoad.enabledModifiers[240]);
        Assert.False(gm.saveLoad.enabledModifiers[248]);
        Assert.Equal("Difficulty: 100", menu.currentDifScore.text);
        // Hovering an unlocked modifier shows its relic name; hovering locked 240 shows Locked
        // (0).
        toggle[239].PointerEnter();
        Assert.Contains("RelicNames.ID239", menu.infoText.text);
        toggle[240].PointerEnter();
        Assert.Equal("Locked (0)", menu.infoText.text);

        // Finishing stores 100 as the run's difficulty score. Once the menu has closed, Submit on
        // the outfit puts enabled 239 into currentRelics and still leaves 2 stars for the shop.
        menu.FinishModifierMenu();
        Assert.Equal(100, gm.runSettings.currentDifficultyScore);
        Assert.True(Engine.RunUntil(() => !locker.room.somethingIsHappening));
        Assert.False(locker.room.modifierMenu.activeSelf);
        Press("Submit");
        Assert.Contains(239, gm.runSettings.currentRelics);
        Assert.Equal("Stars left: 2", locker.room.starsCountText.text);
    }

    // ---------- J12 upgrade room ----------

    [Fact]
    public void UpgradeRoomWalksThePlayerOutAndBackIntoTheElevatorThenLoadsLevelSelect()
    {
        var gm = Manager();
        // Outfit 2 is chosen before MainMenu starts, so its material and the second package are
        // expected once the entry walk ends.
        gm.runSettings.selectedOutfitNum = 2;
        var room = new GameObject("MainMenu").AddComponent<MainMenu>();
        var player = new GameObject("Player");
        room.playerAnim = player.AddComponent<Animator>();
        room.playerBody2D = player.AddComponent<Rigidbody2D>();
        room.playerSprite = player.AddComponent<SpriteRenderer>();
        room.outfitPackages = new[] { Inactive("Package1"), Inactive("Package2") };
        room.barAnim = new GameObject("Bar").AddComponent<Animator>();
        room.elevatorAnim = new GameObject("Elevator").AddComponent<Animator>();

        // The entry can take up to 600 frames. It must end with the player at x = -1.5, looking
        // up, and the bar animator at ActionNum 1.
        Assert.True(Engine.RunUntil(() => !room.somethingIsHappening, 600));
        Assert.Equal(-1.5f, player.transform.position.x);
        Assert.True(room.playerAnim.GetBool("IsLookingUp"));
        Assert.Equal(1, room.barAnim.GetInteger("ActionNum"));
        Assert.Same(gm.playerMaterials[2], room.playerSprite.sharedMaterial);
        Assert.True(room.outfitPackages[1].activeSelf);

        // FinishUpgrading starts the exit within one frame (somethingIsHappening is true). The
        // change to LevelSelect then destroys the player, which the Unity null comparison shows.
        room.FinishUpgrading();
        Frames(1);
        Assert.True(room.somethingIsHappening);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "LevelSelect", 600));
        Assert.True(player == null);
        Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
    }

    // ---------- J13 level select, and scenes loaded through LevelLoader ----------

    [Fact]
    public void LevelSelectGeneratesAFloorChoosesARoomLoadsItAndShowsTheSavedMapOnReturn()
    {
        var gm = Manager();
        Frames(1);
        // After a new run and one frame of the level select, the map must hold one row per
        // LevelUnit.
        gm.SetNewRunSettings(true);
        var select = NewLevelSelect();
        Frames(1);
        var map = gm.runSettings.dungeonLevels;
        Assert.Equal(select.levelUnits.Count, map.Count);
        // Row fields as these assertions use them: [0] is the column a room sits in (8 for the
        // last row here), [3] is -2 on the boss room, and [6] is set to 1 once the room is
        // cleared.
        Assert.Equal(8, map.Last()[0]);
        Assert.Equal(-2, map.Last()[3]);
        // Level 1 is named Basement. Legend 2 is shown and legend 3 is not, and the last unit's
        // bonus outline is on with bossRoomOutline.
        Assert.Equal("Basement", select.floorNameText.text);
        Assert.True(select.gameTypesLegend[2].activeSelf);
        Assert.False(select.gameTypesLegend[3].activeSelf);
        var boss = select.levelUnits.Last();
        Assert.True(boss.bonusOutline.enabled);
        Assert.Same(boss.bossRoomOutline, boss.bonusOutline.sprite);
        var first = select.levelUnits[0];
        // The first unit's sign 2 is expected to show roomTypeSprites[0].
        Assert.Same(first.roomTypeSprites[0], first.gameTypeSigns[2].sprite);

        // Choosing becomes possible once the first unit's outline shows. Every offered room is in
        // column 0, and Navigate down moves to the second choice when there is one, otherwise it
        // stays on the first.
        Assert.True(Engine.RunUntil(() => first.selectOutline.activeSelf, 120));
        var choices = select.currentRoomsToSelect;
        Assert.All(choices, c => Assert.Equal(0, map[c][0]));
        Press("Navigate", new Vector2(0, -1));
        int chosen = choices[choices.Length > 1 ? 1 : 0];
        Assert.True(select.levelUnits[chosen].selectOutline.activeSelf);
        Press("Submit");
        // Submit must load GM_EnemyCount within 10 frames and record the chosen row index as
        // currentRoom.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "GM_EnemyCount", 10));
        Assert.Equal(chosen, gm.runSettings.currentRoom);

        // The room is cleared (Stairs marks it and saves the run), and the game is started again later.
        map[chosen][6] = 1;
        gm.runSettings.SaveRunSettings();
        // Each row is copied with ToArray, so later changes to the live map cannot alter the
        // expected value.
        var savedMap = map.Select(r => r.ToArray()).ToList();
        gm.saveLoad.Save();
        // The game restarts in the LevelSelect scene with the same data folder. The new select
        // must rebuild exactly the saved map, show ActionNum 1 on unit 5 and offer only column-1
        // rooms, now that the column-0 room is cleared.
        Engine.Reset(DataFolder, "LevelSelect");
        gm = Manager();
        var again = NewLevelSelect();
        Frames(1);
        Assert.Equal(savedMap, gm.runSettings.dungeonLevels);
        Assert.Equal(savedMap.Count, again.levelUnits.Count);
        Assert.Equal(1, again.levelUnits[5].myAnim.GetInteger("ActionNum"));
        Assert.NotEmpty(again.currentRoomsToSelect);
        Assert.All(again.currentRoomsToSelect, c => Assert.Equal(1, savedMap[c][0]));
    }

    [Fact]
    public void BossColumnLoadsTheFloorBossAndAFinishedFloorStartsANewMap()
    {
        var gm = Manager();
        Frames(1);
        gm.SetNewRunSettings(true);
        // Two hand-made rows: a cleared room in column 0 and, in column 1, the boss row with -2 in
        // [3], so only row 1 can be chosen. Level 3 is named Freezer and its boss scene is
        // GM_Boss3.
        gm.runSettings.dungeonLevels.Add(new[] { 0, 4, 4, 0, 0, 0, 1 });
        gm.runSettings.dungeonLevels.Add(new[] { 1, 4, 0, -2, 0, 1, 0 });
        gm.runSettings.levelNumber = 3;
        var select = NewLevelSelect();
        Frames(1);
        Assert.Equal(new[] { 1 }, select.currentRoomsToSelect);
        Assert.Equal("Freezer", select.floorNameText.text);
        Assert.True(Engine.RunUntil(() => select.levelUnits[1].selectOutline.activeSelf, 10));
        Press("Submit");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "GM_Boss3", 10));

        // With the boss marked cleared, a new level select is expected to start a fresh map. No
        // row is cleared, the last row's column is 10, and there is one unit per row.
        gm.runSettings.dungeonLevels[1][6] = 1;
        var next = NewLevelSelect();
        Frames(1);
        Assert.Equal(10, gm.runSettings.dungeonLevels.Last()[0]);
        Assert.DoesNotContain(gm.runSettings.dungeonLevels, r => r[6] == 1);
        Assert.Equal(gm.runSettings.dungeonLevels.Count, next.levelUnits.Count);
    }

    [Fact]
    public void LoadLevelGoesThroughLevelLoaderAndIsIgnoredWhileALoadRuns()
    {
        var gm = Manager();
        // LoadLevel sets levelLoading, and a second call while it is set is ignored. After three
        // frames LockerScene is active, not WelcomeScreen, and the flag is clear again.
        gm.LoadLevel("LockerScene");
        Frames(1);
        Assert.True(gm.levelLoading);
        gm.LoadLevel("WelcomeScreen");
        Frames(3);
        Assert.Equal("LockerScene", SceneManager.GetActiveScene().name);
        Assert.False(gm.levelLoading);
        // Assert.True here goes through the Object-to-bool conversion, so the LevelLoader instance
        // must exist.
        Assert.True(LevelLoader.instance);

        // LoadSelectedLevelButton.LoadLevel must reach its levelName scene within one frame.
        var button = new GameObject("LoadButton").AddComponent<LoadSelectedLevelButton>();
        button.levelName = "LevelSelect";
        button.LoadLevel();
        Frames(1);
        Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
    }

    // ---------- set-up ----------

    static readonly Dictionary<int, string> ShopRarities = new Dictionary<int, string>
    {
        [2] = "2", [3] = "2", [4] = "2", [6] = "2", [10] = "0.5", [12] = "0.5", [13] = "0.5", [16] = "0.25", [17] = "0.25", [19] = "0.5",
    };

    /// <summary>The GameManager object with the parts these rooms reach through it (coins, pause menu, pools, power-ups), and
    /// what the scene sets on it: one material per outfit, modifier difficulty scores, shop relic rarities, the game music.</summary>
    static GameManager Manager(System.Action<GameManager> beforeAwake = null)
    {
        // All setup runs inside the callback given to NewGameManager, before the manager starts.
        // The caller's own beforeAwake runs last, so it can override any value set here.
        return NewGameManager(gm =>
        {
            var go = gm.gameObject;
            go.AddComponent<Pooler>();
            // The pause menu sits under the manager with its two muted images and an AudioSource.
            // Its gamepad cursor is inactive and is also put under the manager.
            var pause = UI<PauseMenu>("PauseMenu", go.transform);
            pause.soundMutedImage = UI<Image>("SoundMuted", pause.transform);
            pause.musicMutedImage = UI<Image>("MusicMuted", pause.transform);
            pause.gamepadCursorControl = Inactive("GamepadCursor");
            pause.gamepadCursorControl.transform.SetParent(go.transform);
            pause.audio = pause.gameObject.AddComponent<AudioSource>();
            gm.musicManager.gameMusic = Enumerable.Range(0, 4).Select(i => ScriptableObject.CreateInstance<IntroloopAudio>()).ToArray();
            gm.playerMaterials = Enumerable.Range(0, 3).Select(i => new Material { name = "outfit" + i }).ToArray();
            // The scores are indexed by relic id, 0 to 260. Every modifier relic gets 20 first;
            // 239 and 248 are set after the loop, so their 100 and -10 win.
            gm.modifierDifficultyScores = new int[261];
            foreach (var id in gm.modifierRelics) gm.modifierDifficultyScores[id] = 20;
            gm.modifierDifficultyScores[239] = 100;
            gm.modifierDifficultyScores[248] = -10;
            // Each description has four newline-separated parts, and the third is - unless
            // ShopRarities gives a rarity. For example, relic 16 reads Relic 16, Description,
            // 0.25, Flavour.
            for (int i = 0; i < gm.relicNamesAndDescriptions.Length; i++) gm.relicNamesAndDescriptions[i] = "Relic " + i + "\nDescription\n-\nFlavour";
            foreach (var r in ShopRarities) gm.relicNamesAndDescriptions[r.Key] = "Relic " + r.Key + "\nDescription\n" + r.Value + "\nFlavour";
            beforeAwake?.Invoke(gm);
        });
    }

    /// <summary>
    /// Holds what NewLockerRoom builds, so tests can reach the room, the player, the modifier menu,
    /// the room's AudioSource, and the clip and star sprites they compare against.
    /// </summary>
    sealed class Locker
    {
        public LockerRoom room;
        public GameObject player;
        public ModifiersMenu modifiers;
        public AudioSource audio;
        public AudioClip negative;
        public Sprite full, empty;
    }

    /// <summary>The locker scene: the player, the locker panels and buttons, three outfits with three quests each, the
    /// performance-star shop and the modifier sign with its menu.</summary>
    static Locker NewLockerRoom()
    {
        var l = new Locker();
        var room = l.room = new GameObject("LockerRoom").AddComponent<LockerRoom>();
        l.player = new GameObject("Player");
        room.playerAnim = l.player.AddComponent<Animator>();
        room.playerBody2D = l.player.AddComponent<Rigidbody2D>();
        room.playerSprite = l.player.AddComponent<SpriteRenderer>();
        room.outfitPackages = new[] { Inactive("Package1"), Inactive("Package2") };
        room.lockerAnim = new GameObject("Locker").AddComponent<Animator>();
        room.audioSource = l.audio = room.gameObject.AddComponent<AudioSource>();
        room.positiveSound = new AudioClip { name = "positive" };
        room.negativeSound = l.negative = new AudioClip { name = "negative" };
        room.dayCounter = UI<TextMeshProUGUI>("Day");
        room.lockerUI = UI<Image>("LockerUI");
        room.textBoxUI = UI<Image>("TextBox");
        room.buttonUp = UI<Button>("Up");
        room.buttonDown = UI<Button>("Down");
        // One button serves as both buttonSelect and confirmButton1 and confirms the outfit. Up
        // and Down call ChangeSelection with -1 and +1.
        room.buttonSelect = room.confirmButton1 = UI<Button>("Select");
        room.buttonUp.onClick.AddListener(() => room.ChangeSelection(-1));
        room.buttonDown.onClick.AddListener(() => room.ChangeSelection(1));
        room.confirmButton1.onClick.AddListener(room.OutfitConfirm);
        room.outfitOutlines = Many<Image>("Outline", 3);
        room.outfitImages = Many<Image>("Outfit", 3);
        room.lockerPositions = Many<Image>("LockerPosition", 4);
        // The four locker positions are stacked at y = 3, 1, -1 and -3.
        for (int i = 0; i < 4; i++) room.lockerPositions[i].transform.position = new Vector3(0, 3 - 2 * i, 0);
        // Six entries alternating name and description: Name0, Description0, Name1, and so on.
        room.namesAndDescriptions = Enumerable.Range(0, 3).SelectMany(i => new[] { "Outfits.Name" + i, "Outfits.Description" + i }).ToArray();
        room.abilityDescriptions = Enumerable.Range(0, 3).Select(i => "Outfits.Ability" + i).ToArray();
        room.abilitySprites = Enumerable.Range(0, 4).Select(i => new Sprite { name = "ability" + i }).ToArray();
        room.nameText = UI<TextMeshProUGUI>("Name");
        room.description = UI<TextMeshProUGUI>("Description");
        room.abilityText = UI<TextMeshProUGUI>("Ability");
        room.abilityImage = UI<Image>("AbilityImage");
        // These per-outfit widgets are left empty; the quest rows the tests read are built from
        // questPrefab under questsWrapper.
        room.levelSliders = new Slider[0];
        room.questProgressText = new Text[0];
        room.starImages = new Image[0];
        room.starImageEmpty = l.empty = new Sprite { name = "starEmpty" };
        room.starImageFull = l.full = new Sprite { name = "starFull" };
        // Only the second name of list 1 and the third of list 2 hold the [[num]] placeholder; the
        // locker test reads the latter on outfit 1.
        room.outfitSpecificQuestNames1 = new[] { "Quest 0", "Quest 1 goal [[num]]", "Quest 2" };
        room.outfitSpecificQuestNames2 = new[] { "Quest 0", "Quest 1", "Quest 1 goal [[num]]" };
        room.outfitSpecificQuestNames3 = new[] { "Quest 0", "Quest 1", "Quest 2" };
        room.questPrefab = QuestPrefab();
        room.questsWrapper = new GameObject("Quests");
        // Thirteen shop slots: the tests look for relics in slots 0 to 9 and buy an upgrade
        // through slot 11.
        room.itemImagesBack = Many<Image>("ItemBack", 13);
        room.itemImages = Many<Image>("Item", 13);
        room.notAvailableBig = new Sprite { name = "notAvailable" };
        room.rarityColors = new[] { Color.white, new Color(0, 1, 0), new Color(0, 0, 1), new Color(1, 0, 1) };
        room.rarityOutlines = Many<Outline>("Rarity", 13);
        room.starsCountText = UI<TextMeshProUGUI>("Stars");
        room.starsAnim = new GameObject("StarsAnim").AddComponent<Animator>();
        room.arrows = new GameObject("Arrows");
        // Nine upgrade sprites and descriptions with three counters, one per outfit.
        room.outfitUpgradeSprite = Enumerable.Range(0, 9).Select(i => new Sprite { name = "upgrade" + i }).ToArray();
        room.outfitExtraUpgradesDescriptions = Enumerable.Range(0, 9).Select(i => "Upgrades.Description" + i).ToArray();
        room.outfitExtraUpgradesCounter = Many<TextMeshProUGUI>("UpgradeCounter", 3);
        room.infoTextCloud = Inactive("InfoCloud");
        room.infoText = UI<TextMeshProUGUI>("InfoText");
        room.priceText = UI<TextMeshProUGUI>("Price");
        room.canExitToMainMenuUI = Inactive("CanExit");
        room.modifierSign = new GameObject("ModifierSign");
        // The menu object starts inactive, as in the scene; NewModifiersMenu adds its component to
        // that object.
        room.modifierMenu = Inactive("ModifierMenu");
        l.modifiers = NewModifiersMenu(room.modifierMenu, room);
        return l;
    }

    /// <summary>The run-modifier menu as it sits, inactive, in the locker scene: a toggle prefab and two containers.</summary>
    static ModifiersMenu NewModifiersMenu(GameObject holder, LockerRoom lockerRoom)
    {
        var menu = holder.AddComponent<ModifiersMenu>();
        menu.lockerRoom = lockerRoom;
        // The toggle template is a prefab with its image, front image, selected image and score
        // text as children. The menu is expected to build its toggles from it (20 in the modifier
        // test).
        var prefab = Engine.NewPrefab("ModifierToggle");
        var toggle = prefab.AddComponent<ModifierToggle>();
        toggle.image = prefab.AddComponent<Image>();
        toggle.relicImageFront = PrefabChild<Image>(prefab, "Front");
        toggle.selectedImage = PrefabChild<Image>(prefab, "Selected");
        toggle.scoreText = PrefabChild<TextMeshProUGUI>(prefab, "Score");
        menu.togglePrefab = toggle;
        menu.positiveModifierContainer = new GameObject("Positive");
        menu.negativeModifierContainer = new GameObject("Negative");
        menu.positiveModifierContainer.transform.SetParent(holder.transform);
        menu.negativeModifierContainer.transform.SetParent(holder.transform);
        menu.infoTextCloud = Inactive("ModifierInfo");
        menu.infoText = UI<TextMeshProUGUI>("ModifierInfoText");
        menu.currentDifScore = UI<TextMeshProUGUI>("DifScore");
        menu.difHighScore = UI<TextMeshProUGUI>("BestScore");
        menu.audio = holder.AddComponent<AudioSource>();
        menu.positiveAudio = new AudioClip { name = "modifierOn" };
        menu.negativeAudio = new AudioClip { name = "modifierLocked" };
        return menu;
    }

    /// <summary>
    /// Quest row template: a QuestItem with slider, star image, progress text and name text
    /// children; the locker test expects three rows for outfit 1.
    /// </summary>
    static GameObject QuestPrefab()
    {
        var prefab = Engine.NewPrefab("Quest");
        var item = prefab.AddComponent<QuestItem>();
        item.levelSlider = PrefabChild<Slider>(prefab, "Slider");
        item.startImage = PrefabChild<Image>(prefab, "Star");
        item.questProgressText = PrefabChild<Text>(prefab, "Progress");
        item.questNameText = PrefabChild<TextMeshProUGUI>(prefab, "Name");
        return prefab;
    }

    /// <summary>
    /// A player with one SpriteRenderer and two inactive packages, for PlayerOutfit to set from the
    /// run's selected outfit.
    /// </summary>
    static PlayerOutfit NewPlayerOutfit()
    {
        var outfit = new GameObject("Player").AddComponent<PlayerOutfit>();
        outfit.playerSprites = new[] { outfit.gameObject.AddComponent<SpriteRenderer>() };
        outfit.outfitPackages = new[] { Inactive("Package1"), Inactive("Package2") };
        return outfit;
    }

    /// <summary>The level select scene: the manager with its room prefab (seven connection lines, five signs, outlines),
    /// the legend and the floor name.</summary>
    static LevelSelectManager NewLevelSelect()
    {
        var select = new GameObject("LevelSelectManager").AddComponent<LevelSelectManager>();
        var prefab = Engine.NewPrefab("LevelUnit");
        var unit = prefab.AddComponent<LevelUnit>();
        unit.myAnim = prefab.AddComponent<Animator>();
        // Seven connection lines, each an inactive child of the unit prefab with its own
        // SpriteRenderer.
        unit.connectionLines = Enumerable.Range(0, 7).Select(i => { var line = Engine.NewPrefab("Line" + i); line.AddComponent<SpriteRenderer>(); line.SetActive(false); line.transform.SetParent(prefab.transform); return line; }).ToArray();
        unit.gameTypeSigns = Enumerable.Range(0, 5).Select(i => PrefabChild<SpriteRenderer>(prefab, "Sign" + i)).ToArray();
        // The signs and outlines start off, so an assertion that finds one on shows the level
        // select switched it on.
        foreach (var sign in unit.gameTypeSigns) sign.enabled = false;
        unit.bonusOutline = PrefabChild<SpriteRenderer>(prefab, "BonusOutline");
        unit.bonusOutline.enabled = false;
        unit.selectOutline = PrefabChild<Transform>(prefab, "SelectOutline").gameObject;
        unit.selectOutline.SetActive(false);
        unit.roomTypeSprites = Enumerable.Range(0, 9).Select(i => new Sprite { name = "roomType" + i }).ToArray();
        unit.relicSprite = new Sprite { name = "relic" };
        unit.gemSprite = new Sprite { name = "gem" };
        unit.questionMarkSprite = new Sprite { name = "question" };
        unit.exclamationMarkSprite = new Sprite { name = "exclamation" };
        unit.barSprite = new Sprite { name = "bar" };
        unit.bossRoomOutline = new Sprite { name = "bossOutline" };
        unit.bonusRoomOutline = new Sprite { name = "bonusOutline" };
        select.levelUnitPrefab = prefab;
        select.levelUnits = new List<LevelUnit>();
        // Nine legend objects, one per room type sprite; the test checks that 2 is shown and 3 is
        // not.
        select.gameTypesLegend = Enumerable.Range(0, 9).Select(i => new GameObject("Legend" + i)).ToArray();
        select.additionalLegendItems = new[] { new GameObject("GemLegend") };
        select.audioSource = select.gameObject.AddComponent<AudioSource>();
        select.floorNameText = UI<TextMeshProUGUI>("FloorName");
        return select;
    }

    /// <summary>
    /// Presses the named action of the manager's playerInput, with a value for Move or Navigate,
    /// then runs one frame so the press is handled before the next assertion.
    /// </summary>
    static void Press(string action, Vector2? value = null)
    {
        var a = GameManager.instance.playerInput.actions[action];
        if (value.HasValue) a.Press(value.Value); else a.Press();
        Frames(1);
    }

    /// <summary>
    /// Each UI object gets a RectTransform when created, as UI objects in a scene have.
    /// </summary>
    static T UI<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Builds count objects named name0, name1 and so on, in that order.
    /// </summary>
    static T[] Many<T>(string name, int count) where T : Component => Enumerable.Range(0, count).Select(i => UI<T>(name + i)).ToArray();

    /// <summary>
    /// Inactive objects stand for parts the code under test is expected to switch on.
    /// </summary>
    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Reuses a component the new child already has before adding one, so
    /// PrefabChild&lt;Transform&gt; gives back the child's own Transform for SelectOutline.
    /// </summary>
    static T PrefabChild<T>(GameObject prefab, string name) where T : Component
    {
        var child = Engine.NewPrefab(name);
        child.transform.SetParent(prefab.transform);
        return child.GetComponent<T>() ?? child.AddComponent<T>();
    }
}
