using System.IO;
using UnityEngine;

/// <summary>
/// The player's progress between runs, kept on the GameManager object. Save writes it as JSON to
/// save.json under Application.persistentDataPath, AwakeCall reads it back (or starts a new save),
/// and the current run is kept apart in run.json through SaveRunSettings and LoadPlayer.
/// </summary>
public class SaveLoad : MonoBehaviour
{
    [Header("Progress")]
    public int tutorialNum;
    public bool hasSavedRun;
    public int prevCoinCount;
    public int dayNumber;
    /// <summary>
    /// -10000 or lower means no run has been won yet (ModifiersMenu shows "/").
    /// </summary>
    public int highestBeatenDifficulty = -10000;

    [Header("Settings")]
    public bool mouseAimEnabled = true;
    public float soundVolume = 20f;
    public float musicVolume = 20f;
    public float screenShakeAmount = 1f;
    public float cameraLeadAmount = 1f;

    [Header("Unlocks")]
    // Gem ids 0 to 3 are the four power gems. -1 is locked, 0 and up is unlocked and counts the
    // gem's uses. The slots after 4 are reset to -1 at the start of every run.
    public int[] unlockedGems = new int[8];
    // One entry per relic id (0 to 260); 1 is unlocked.
    public int[] unlockedRelics = new int[261];
    public bool[] unlockedOutfits = new bool[20];
    // Room types 0 to 8, as LevelSelectManager names them; 1 is unlocked.
    public int[] unlockedRoomTypes = new int[9];
    // One entry per relic id; only the modifier relics are ever turned on.
    public bool[] enabledModifiers = new bool[261];

    [Header("Stats and quests")]
    public int[] outfitKills = new int[20];
    // 20 outfits by 30 quest slots, the same shape as GameManager.outfitQuestGoals.
    public int[,] outfitQuests = new int[20, 30];
    // One entry per StatCounter stat id (0 to 79).
    public int[] allStatsCounter = new int[80];
    // Indexed by instructions.roomTypeId: room types from 0 and boss rooms from 100.
    public bool[] wasGameTypeEncountered = new bool[200];

    [Header("Twitch")]
    public string twitchUsername = "";
    public string twitchChannelName = "";
    public string twitchPassword = "";
    // 0 chat picks relics, 1 chat becomes enemies, 2 chat spawns stuff.
    public bool[] twitchEnabledThings = new bool[3];
    // 0 votes needed to spawn, 1 enemy name opacity in percent, 2 relic picking time in seconds.
    public int[] twitchSettings = new int[] { 10, 100, 30 };

    // The outfit relics that GameManager.CheckAndUnlockImportantRelics hands out as the player's
    // max level grows. They start locked; every other outfit relic starts unlocked.
    static readonly int[] levelUnlockedOutfitRelics = new int[] {
        56, 100, 102, 105, 124, 125, 126, 129,
        7, 109, 110, 196, 29, 36, 99, 106, 122, 123, 128, 204,
        1, 107, 113, 150, 40, 103, 104, 195, 203, 206, 207, 209,
        22, 108, 201, 101, 197, 202, 127, 205, 208 };

    // The relic that a boss gives for a kill at full health.
    const int fullHealthBossRelic = 55;

    string SavePath
    {
        get { return Path.Combine(Application.persistentDataPath, "save.json"); }
    }

    string RunPath
    {
        get { return Path.Combine(Application.persistentDataPath, "run.json"); }
    }

    /// <summary>
    /// Called by GameManager.Awake after SetOutfitLockedRelics, which fills the modifier and gem
    /// relic lists that a new save uses.
    /// </summary>
    public void AwakeCall()
    {
        if (File.Exists(SavePath))
        {
            SaveLoadData data = JsonUtility.FromJson<SaveLoadData>(File.ReadAllText(SavePath));

            tutorialNum = data.tutorialNum;
            hasSavedRun = data.hasSavedRun;
            prevCoinCount = data.prevCoinCount;
            dayNumber = data.dayNumber;
            highestBeatenDifficulty = data.highestBeatenDifficulty;

            mouseAimEnabled = data.mouseAimEnabled;
            soundVolume = data.soundVolume;
            musicVolume = data.musicVolume;
            screenShakeAmount = data.screenShakeAmount;
            cameraLeadAmount = data.cameraLeadAmount;

            unlockedGems = data.unlockedGems;
            unlockedRelics = data.unlockedRelics;
            unlockedOutfits = data.unlockedOutfits;
            unlockedRoomTypes = data.unlockedRoomTypes;
            enabledModifiers = data.enabledModifiers;

            outfitKills = data.outfitKills;
            allStatsCounter = data.allStatsCounter;
            wasGameTypeEncountered = data.wasGameTypeEncountered;

            // The grid is stored row by row, 30 slots per outfit: outfit 2, slot 5 is entry 65.
            outfitQuests = new int[20, 30];
            for (int i = 0; i < data.outfitQuests.Length; i++)
            {
                outfitQuests[i / 30, i % 30] = data.outfitQuests[i];
            }

            twitchUsername = data.twitchUsername;
            twitchChannelName = data.twitchChannelName;
            twitchPassword = data.twitchPassword;
            twitchEnabledThings = data.twitchEnabledThings;
            twitchSettings = data.twitchSettings;
        }
        else
        {
            Debug.Log("No save file in " + SavePath + ", starting a new save");
            NewSave();
        }
    }

    /// <summary>
    /// A first start: only the first outfit and room types 0 to 2 are open, no gem, and every
    /// relic is unlocked except the ones the game hands out later (modifiers, gem relics,
    /// level-gated outfit relics and the full-health boss relic).
    /// </summary>
    void NewSave()
    {
        tutorialNum = 0;
        hasSavedRun = false;
        prevCoinCount = 0;
        dayNumber = 0;
        highestBeatenDifficulty = -10000;

        mouseAimEnabled = true;
        // 20 leaves the mixer at 0 dB (MusicManager.SetSoundVolume).
        soundVolume = 20f;
        musicVolume = 20f;
        screenShakeAmount = 1f;
        cameraLeadAmount = 1f;

        unlockedGems = new int[8];
        for (int i = 0; i < unlockedGems.Length; i++)
        {
            unlockedGems[i] = -1;
        }

        unlockedOutfits = new bool[20];
        unlockedOutfits[0] = true;

        unlockedRoomTypes = new int[9];
        unlockedRoomTypes[0] = 1;
        unlockedRoomTypes[1] = 1;
        unlockedRoomTypes[2] = 1;

        unlockedRelics = new int[261];
        for (int i = 0; i < unlockedRelics.Length; i++)
        {
            unlockedRelics[i] = 1;
        }
        for (int i = 0; i < GameManager.instance.modifierRelics.Length; i++)
        {
            unlockedRelics[GameManager.instance.modifierRelics[i]] = 0;
        }
        for (int i = 0; i < GameManager.instance.gemSpecificRelics.Count; i++)
        {
            unlockedRelics[GameManager.instance.gemSpecificRelics[i]] = 0;
        }
        for (int i = 0; i < levelUnlockedOutfitRelics.Length; i++)
        {
            unlockedRelics[levelUnlockedOutfitRelics[i]] = 0;
        }
        unlockedRelics[fullHealthBossRelic] = 0;

        enabledModifiers = new bool[261];

        outfitKills = new int[20];
        outfitQuests = new int[20, 30];
        allStatsCounter = new int[80];
        wasGameTypeEncountered = new bool[200];

        twitchUsername = "";
        twitchChannelName = "";
        twitchPassword = "";
        twitchEnabledThings = new bool[3];
        twitchSettings = new int[] { 10, 100, 30 };
    }

    public void Save()
    {
        SaveLoadData data = new SaveLoadData();

        data.tutorialNum = tutorialNum;
        data.hasSavedRun = hasSavedRun;
        data.prevCoinCount = prevCoinCount;
        data.dayNumber = dayNumber;
        data.highestBeatenDifficulty = highestBeatenDifficulty;

        data.mouseAimEnabled = mouseAimEnabled;
        data.soundVolume = soundVolume;
        data.musicVolume = musicVolume;
        data.screenShakeAmount = screenShakeAmount;
        data.cameraLeadAmount = cameraLeadAmount;

        data.unlockedGems = unlockedGems;
        data.unlockedRelics = unlockedRelics;
        data.unlockedOutfits = unlockedOutfits;
        data.unlockedRoomTypes = unlockedRoomTypes;
        data.enabledModifiers = enabledModifiers;

        data.outfitKills = outfitKills;
        data.allStatsCounter = allStatsCounter;
        data.wasGameTypeEncountered = wasGameTypeEncountered;

        // JsonUtility can't write a two-dimensional array, so the quest grid goes in flat.
        int width = outfitQuests.GetLength(1);
        data.outfitQuests = new int[outfitQuests.Length];
        for (int i = 0; i < data.outfitQuests.Length; i++)
        {
            data.outfitQuests[i] = outfitQuests[i / width, i % width];
        }

        data.twitchUsername = twitchUsername;
        data.twitchChannelName = twitchChannelName;
        data.twitchPassword = twitchPassword;
        data.twitchEnabledThings = twitchEnabledThings;
        data.twitchSettings = twitchSettings;

        File.WriteAllText(SavePath, JsonUtility.ToJson(data));
    }

    /// <summary>
    /// Removes both the progress and the saved run; the next AwakeCall starts a new save.
    /// </summary>
    public void DeleteSave()
    {
        if (File.Exists(SavePath))
        {
            File.Delete(SavePath);
        }
        if (File.Exists(RunPath))
        {
            File.Delete(RunPath);
        }
    }

    public void SaveRunSettings(RunSettings runSettings)
    {
        RunSettingsSave data = new RunSettingsSave(runSettings);
        File.WriteAllText(RunPath, JsonUtility.ToJson(data));
    }

    /// <summary>
    /// The run last written by SaveRunSettings, or null when there is none.
    /// </summary>
    public RunSettingsSave LoadPlayer()
    {
        if (File.Exists(RunPath))
        {
            return JsonUtility.FromJson<RunSettingsSave>(File.ReadAllText(RunPath));
        }

        Debug.LogError("Run save file not found in " + RunPath);
        return null;
    }
}

/// <summary>
/// What Save writes: the fields of SaveLoad, with the outfit quest grid flattened row by row.
/// </summary>
[System.Serializable]
public class SaveLoadData
{
    public int tutorialNum;
    public bool hasSavedRun;
    public int prevCoinCount;
    public int dayNumber;
    public int highestBeatenDifficulty;

    public bool mouseAimEnabled;
    public float soundVolume;
    public float musicVolume;
    public float screenShakeAmount;
    public float cameraLeadAmount;

    public int[] unlockedGems;
    public int[] unlockedRelics;
    public bool[] unlockedOutfits;
    public int[] unlockedRoomTypes;
    public bool[] enabledModifiers;

    public int[] outfitKills;
    public int[] outfitQuests;
    public int[] allStatsCounter;
    public bool[] wasGameTypeEncountered;

    public string twitchUsername;
    public string twitchChannelName;
    public string twitchPassword;
    public bool[] twitchEnabledThings;
    public int[] twitchSettings;
}
