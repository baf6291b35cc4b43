/*
 * Holds the state of the current run on a ScriptableObject and moves it to and from storage
 * through GameManager.instance.saveLoad. LoadRunSettings copies each field from a RunSettingsSave,
 * cloning arrays and lists, and pads the curse array to 1000 entries. OnEnableCall loads a saved
 * run and then rebuilds dungeonLevels from a flat array of seven ints per level; SaveRunSettings
 * flattens dungeonLevels into that array before handing the object to the save system. The
 * RunSettingsSave constructor builds the snapshot that gets saved.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RunSettingsObject", menuName = "MyObjects/RunSettings")]
public class RunSettings : ScriptableObject
{
    // --SAVED/USED VALUES--

    public bool piggyBroken;

    // Energy
    public int currentEnergy;
    // Equiped gems
    public int[] equipedGems = new int[4];

    // Dungeon Layout/Rooms
    public List<int[]> dungeonLevels;
    /// <summary>
    /// Flat form of dungeonLevels: level i, slot j sits at index i * 7 + j, so three levels take 21
    /// ints. This array is what gets saved and loaded, not the list.
    /// </summary>
    public int[] dungeonLevelsSaver;
    public int currentRoom;

    // Relics
    public List<int> currentRelics;

    // Skin
    public int selectedOutfitNum;


    // Run stackable upgrades
    public int freeUpgrades;
    public int extraLives;

    // Run Tracking
    public int attacksShot;
    public bool hasPhoenixEgg;
    public int coins;
    public bool bossTelegraphed;
    public int treasureGolbinsSpawned;
    public int roomsClearedThisRun;
    /// <summary>
    /// Its length comes from the saved copy after a load, not from this initializer.
    /// </summary>
    public int[] extraUpgrades = new int[10];

    // Objects
    public List<string> remainingCollectablesList = new List<string>();

    //Player Health and XP
    public int currentPlayerLevel;
    public float currentXp;
    public int playerMaxLevel;
    public bool nextLevelReady;

    // Curses
    public int currentCurse;

    // Bar
    public int currentBarRefreshCost;
    public int currentBarDebuffRemoveCost;

    // Level
    public int levelNumber = 1;
    public int enemiesKilledThisRound;

    // Player Health
    public int playerHealthHolder;
    public int playerMaxHP;
    public int playerSoulHP;
    public int playerTemporaryHP;

    // Player Energy
    public int extraMaxEnergy;

    // Twitch Spawns
    public int[] twitchSpawnVotes = new int[3];

    // Gem Equip Test
    public bool gemEquipAvailable;
    // Relics
    public List<int> bossUnavailableRelics = new List<int>();
    // Run storage
    public List<List<int>> outfitDissabledRelics;
    public List<List<int>> outfitSpecificRelics;
    /// <summary>
    /// This list and the ones above and below it are copied by new List from the save data, so a
    /// null in the saved data makes that copy throw.
    /// </summary>
    public List<int> runDissabledRelics;
    public List<int> relicHuntDissabledRelics;
    public List<int> runAvailableNegativeRelics;

    // Cursing
    public bool[] isRelicCursed = new bool[1000];

    // Music
    public int[] gameMusicOrder = new int[4];

    // Run Difficulty
    public int currentDifficultyScore;
    public bool anyPositiveModifierEnabled;

    // Point Tracking
    public int bossCallForwardCounter;
    /// <summary>
    /// This counter and the two outfit relic lists above are not copied by LoadRunSettings or the
    /// RunSettingsSave constructor, so they are not part of a saved run.
    /// </summary>
    public int numberOfSoulRecyclerProcks;




    /// <summary>
    /// Does nothing unless the save system reports a saved run. Otherwise every field,
    /// dungeonLevels included, keeps its current value.
    /// </summary>
    public void OnEnableCall()
    {
        if (GameManager.instance.saveLoad.hasSavedRun)
        {
            // Loading comes first because the rebuild below reads dungeonLevelsSaver, which
            // LoadRunSettings fills.
            LoadRunSettings();
            // arrayed data thingy
            dungeonLevels = new List<int[]>();
            // Integer division drops any leftover entries: a saver of 23 ints gives 3 levels, and
            // the last 2 ints are ignored.
            for (int i = 0; i < dungeonLevelsSaver.Length / 7; i++)
            {
                int[] levelData = new int[7];
                for (int j = 0; j < 7; j++)
                {
                    levelData[j] = dungeonLevelsSaver[(i * 7) + j];
                }
                dungeonLevels.Add(levelData);
            }
            // Every rebuilt level has 7 slots, so this clears the saved-run flag when the flat
            // array held fewer than 7 values and no level could be rebuilt.
            if (dungeonLevels.Count == 0 || dungeonLevels[0].Length < 5)
            {
                GameManager.instance.saveLoad.hasSavedRun = false;
            }
        }
    }



    /// <summary>
    /// If dungeonLevels is null, the existing flat array is saved as it is.
    /// </summary>
    public void SaveRunSettings()
    {
        /// arrayed data stuff
        if (dungeonLevels != null)
        {
            // Each level must hold at least 7 ints; any entries past the seventh are not saved.
            dungeonLevelsSaver = new int[dungeonLevels.Count * 7];
            for (int i = 0; i < dungeonLevels.Count; i++)
            {
                for (int j = 0; j < 7; j += 1)
                {
                    dungeonLevelsSaver[(i*7) + j] = dungeonLevels[i][j];
                }
            }
        }
    
        // The whole object is passed along, and the RunSettingsSave constructor copies from it.
        GameManager.instance.saveLoad.SaveRunSettings(this);
    }
    /// <summary>
    /// Copies every saved field into this object, then refreshes the outfit-locked relics from the
    /// loaded values. Each copied array or list must be non-null in the save data, or the copy
    /// throws.
    /// </summary>
    public void LoadRunSettings()
    {
        RunSettingsSave data = GameManager.instance.saveLoad.LoadPlayer();
        piggyBroken = data.piggyBroken;
        currentEnergy = data.currentEnergy;
        // Arrays are cloned and lists copied into new lists, so later changes to the run do not
        // change the loaded save data.
        equipedGems = (int[])data.equipedGems.Clone();
        dungeonLevelsSaver = (int[])data.dungeonLevelsSaver.Clone();
        currentRoom = data.currentRoom;
        currentRelics = new List<int>(data.currentRelics);
        selectedOutfitNum = data.selectedOutfitNum;
        freeUpgrades = data.freeUpgrades;
        extraLives = data.extraLives;
        attacksShot = data.attacksShot;
        hasPhoenixEgg = data.hasPhoenixEgg;
        coins = data.coins;
        bossTelegraphed = data.bossTelegraphed;
        treasureGolbinsSpawned = data.treasureGolbinsSpawned;
        roomsClearedThisRun = data.roomsClearedThisRun;
        extraUpgrades = (int[])data.extraUpgrades.Clone();
        remainingCollectablesList = new List<string>(data.remainingCollectablesList);
        currentPlayerLevel = data.currentPlayerLevel;
        currentXp = data.currentXp;
        playerMaxLevel = data.playerMaxLevel;
        nextLevelReady = data.nextLevelReady;
        currentCurse = data.currentCurse;
        levelNumber = data.levelNumber;
        enemiesKilledThisRound = data.enemiesKilledThisRound;
        playerHealthHolder = data.playerHealthHolder;
        playerMaxHP = data.playerMaxHP;
        playerSoulHP = data.playerSoulHP;
        playerTemporaryHP = data.playerTemporaryHP;
        extraMaxEnergy = data.extraMaxEnergy;
        twitchSpawnVotes = (int[])data.twitchSpawnVotes.Clone();
        bossUnavailableRelics = new List<int>(data.bossUnavailableRelics);
        runDissabledRelics = new List<int>(data.runDissabledRelics);
        relicHuntDissabledRelics = new List<int>(data.relicHuntDissabledRelics);
        runAvailableNegativeRelics = new List<int>(data.runAvailableNegativeRelics);
        isRelicCursed = (bool[])data.isRelicCursed.Clone();
        // Older saves can hold a shorter curse array. For example, 500 saved flags are copied into
        // a fresh 1000-slot array, and slots 500 to 999 stay false.
        if (isRelicCursed.Length < 1000)
        {
            isRelicCursed = new bool[1000];
            for (int i = 0; i < data.isRelicCursed.Length; i++)
            {
                isRelicCursed[i] = data.isRelicCursed[i];
            }
            // The padded array is also written back into the loaded data object, so that object
            // now holds 1000 flags as well.
            data.isRelicCursed = (bool[])isRelicCursed.Clone();
        }
        gameMusicOrder = (int[])data.gameMusicOrder.Clone();

        currentDifficultyScore = data.currentDifficultyScore;
        anyPositiveModifierEnabled = data.anyPositiveModifierEnabled;

        bossCallForwardCounter = data.bossCallForwardCounter;

        gemEquipAvailable = data.gemEquipAvailable;

        currentBarRefreshCost = data.currentBarRefreshCost;
        currentBarDebuffRemoveCost = data.currentBarDebuffRemoveCost;

        // Called after all fields are set, so it sees the loaded outfit and relic state.
        GameManager.instance.SetOutfitLockedRelics();
    }
}








/// <summary>
/// Serializable snapshot of RunSettings. Unlike loading, it does not write back a padded curse
/// array.
/// </summary>
[System.Serializable]
public class RunSettingsSave
{
    public bool piggyBroken;

    // Energy
    public int currentEnergy;
    public int[] equipedGems;

    // Dungeon Layout/Rooms
    public int[] dungeonLevelsSaver;
    public int currentRoom;

    // Relics
    public List<int> currentRelics;

    // Skin
    public int selectedOutfitNum;


    // Run stackable upgrades
    public int freeUpgrades;
    public int extraLives;


    // Run Tracking
    public int attacksShot;
    public bool hasPhoenixEgg;
    public int coins;
    public bool bossTelegraphed;
    public int treasureGolbinsSpawned;
    public int roomsClearedThisRun;

    public int[] extraUpgrades;


    // OBJECTS
    public List<string> remainingCollectablesList;

    //Player Health and XP
    public int currentPlayerLevel;
    public float currentXp;
    public int playerMaxLevel;
    public bool nextLevelReady;

    // Curses
    public int currentCurse;

    // Bar
    public int currentBarRefreshCost;
    public int currentBarDebuffRemoveCost;

    // Level
    public int levelNumber;
    public int enemiesKilledThisRound;

    // Health
    public int playerHealthHolder;
    public int playerMaxHP;
    public int playerSoulHP;
    public int playerTemporaryHP;

    // Energy
    public int extraMaxEnergy;

    // Twitch
    public int[] twitchSpawnVotes;

    // Relics
    public bool gemEquipAvailable;
    public List<int> bossUnavailableRelics;
    public List<int> runDissabledRelics;
    public List<int> relicHuntDissabledRelics;
    public List<int> runAvailableNegativeRelics;
    public bool[] isRelicCursed;

    // Music
    public int[] gameMusicOrder;

    // Run Difficulty
    public int currentDifficultyScore;
    public bool anyPositiveModifierEnabled;

    // Point Tracking
    public int bossCallForwardCounter;

    /// <summary>
    /// Copies every listed field from the live run, cloning arrays and copying lists so the
    /// snapshot stays fixed when the run changes later. Any null array or list in the run makes the
    /// copy throw.
    /// </summary>
    public RunSettingsSave(RunSettings runSettings)
    {
        piggyBroken = runSettings.piggyBroken;
        currentEnergy = runSettings.currentEnergy;
        equipedGems = (int[])runSettings.equipedGems.Clone();
        // dungeonLevelsSaver is copied as it stands, so it only matches dungeonLevels after
        // SaveRunSettings has flattened them.
        dungeonLevelsSaver = (int[])runSettings.dungeonLevelsSaver.Clone();
        currentRoom = runSettings.currentRoom;
        currentRelics = new List<int>(runSettings.currentRelics);
        selectedOutfitNum = runSettings.selectedOutfitNum;
        freeUpgrades = runSettings.freeUpgrades;
        extraLives = runSettings.extraLives;
        attacksShot = runSettings.attacksShot;
        hasPhoenixEgg = runSettings.hasPhoenixEgg;
        coins = runSettings.coins;
        bossTelegraphed = runSettings.bossTelegraphed;
        treasureGolbinsSpawned = runSettings.treasureGolbinsSpawned;
        roomsClearedThisRun = runSettings.roomsClearedThisRun;
        extraUpgrades = (int[])runSettings.extraUpgrades.Clone();
        remainingCollectablesList = new List<string>(runSettings.remainingCollectablesList);
        currentPlayerLevel = runSettings.currentPlayerLevel;
        currentXp = runSettings.currentXp;
        playerMaxLevel = runSettings.playerMaxLevel;
        nextLevelReady = runSettings.nextLevelReady;
        currentCurse = runSettings.currentCurse;
        currentBarRefreshCost = runSettings.currentBarRefreshCost;
        currentBarDebuffRemoveCost = runSettings.currentBarDebuffRemoveCost;
        levelNumber = runSettings.levelNumber;
        enemiesKilledThisRound = runSettings.enemiesKilledThisRound;
        playerHealthHolder = runSettings.playerHealthHolder;
        playerMaxHP = runSettings.playerMaxHP;
        playerSoulHP = runSettings.playerSoulHP;
        playerTemporaryHP = runSettings.playerTemporaryHP;
        extraMaxEnergy = runSettings.extraMaxEnergy;
        twitchSpawnVotes = (int[])runSettings.twitchSpawnVotes.Clone();
        bossUnavailableRelics = new List<int>(runSettings.bossUnavailableRelics);
        runDissabledRelics = new List<int>(runSettings.runDissabledRelics);
        relicHuntDissabledRelics = new List<int>(runSettings.relicHuntDissabledRelics);
        runAvailableNegativeRelics = new List<int>(runSettings.runAvailableNegativeRelics);
        isRelicCursed = (bool[])runSettings.isRelicCursed.Clone();
        // Padding here uses the same rule as loading: a shorter curse array becomes 1000 flags,
        // and the unsaved slots are false.
        if (isRelicCursed.Length < 1000)
        {
            isRelicCursed = new bool[1000];
            for (int i = 0; i < runSettings.isRelicCursed.Length; i++)
            {
                isRelicCursed[i] = runSettings.isRelicCursed[i];
            }
        }
        gameMusicOrder = (int[])runSettings.gameMusicOrder.Clone();

        currentDifficultyScore = runSettings.currentDifficultyScore;
        anyPositiveModifierEnabled = runSettings.anyPositiveModifierEnabled;

        bossCallForwardCounter = runSettings.bossCallForwardCounter;

        gemEquipAvailable = runSettings.gemEquipAvailable;
    }
}
