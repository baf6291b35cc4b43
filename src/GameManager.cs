/*
 * Keeps one manager object alive across scenes and routes run-wide work through its static
 * instance: relic tables and run resets, enemy spawning and counting, level loading, quest
 * progress and pathfinding queries. Awake builds the relic ID lists, quest goals and input, and
 * the prologue wipe runs last so it overrides loaded save data. Spawn methods raise per-type enemy
 * counts, EnemyKilled lowers them and turns kills into stat changes, and a death coroutine moves
 * each EnemyBase from the alive list through the dying list to the dead list. Relic state lives in
 * runSettings: SetNewRunSettings resets it, OnPickUpRelics applies pickup effects and curse
 * penalties, and GetRelicValue and GetRelicSprite choose normal or cursed tables per relic.
 * LoadLevel clears the enemy lists and hands the scene name to LevelLoader one frame later.
 */
using Assets.SimpleLocalization;
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Fields hold inspector-assigned references and ID tables; methods below often reach them through
/// the static instance, which is this same object once Awake has kept the first copy.
/// </summary>
public class GameManager : MonoBehaviour
{
    // singleton
    public static GameManager instance;

    #region SKD Stuff
    /// <summary>
    /// isSteamBuild gates every achievement unlock in EnemyKilled and OnPickUpRelics; the stats
    /// behind those achievements are still counted when it is false.
    /// </summary>
    [Header("SKDs")]
    [Space(10)]
    public bool isSteamBuild;
    public bool isSteamConnected;
    #endregion

    /// <summary>
    /// Save data whose arrays (unlockedRelics, outfitKills, outfitQuests, allStatsCounter,
    /// unlockedGems) are indexed by relic ID, outfit number or stat index and are read and written
    /// directly by the methods here.
    /// </summary>
    public SaveLoad saveLoad;
    public Currency currency;
    public PauseMenu pauseMenu;

    [Header("The rest")]
    [Space(10)]

    public bool isCanvasHidden;

    // the demo build :((
    public bool isDemoBuild;
    public bool isExclusiveBuild;
    /// <summary>
    /// When true, the last step of Awake erases outfit 2's unlock, kills, all 30 quest columns,
    /// five stat counters and its outfit-specific relic unlocks from the loaded save.
    /// </summary>
    public bool isPrologue;

    // skill bar stuff
    public bool controllerInfoShown;

    public Texture2D cursorTexture;

    #region Inputs

    public bool usingMouseAndKeyboard;

    /// <summary>
    /// Set in Awake from PlayerPrefs; PlayerPrefs.GetInt yields 0 when the key has never been
    /// saved.
    /// </summary>
    public int camSizeMode;

    public string[] keyboardBindingStrings;
    public Sprite[] controllerBindingSprites;

    public PlayerLevelManager playerLevelManager;
    public PlayerInput playerInput;
    #endregion

    #region Twitch
    public TwitchChat twitch;

    public TwitchSpawnsStuff twitchSpawsStuff;
    #endregion

    #region Pause game stuff
    /// <summary>
    /// While true, TimeScaleCoroutine quits early and leaves Time.timeScale where it was.
    /// </summary>
    public bool gameIsPaused;
    /// <summary>
    /// Held true for GetRelicValue(32) seconds by DoubleDamage and cleared by SetNewRunSettings.
    /// </summary>
    public bool redPaintDamage;
    /// <summary>
    /// Read from a Fading component on the same GameObject in Awake.
    /// </summary>
    private Fading fading;
    #endregion
    #region Spawner Effects
    public GameObject targetIndicator;
    #endregion

    // just an instance that is refered a lot
    public MusicManager musicManager;

    public StatCounter statCounter;

    public GameObject[] bloodSplats;

    #region Enemies
    [Header("Enemies")]
    [Space(16)]

    // enemy gameobjects LEVEL 1
    public GameObject shovelPeasant;
    public GameObject blackSmith;
    public GameObject pitchforksGuy;

    // enemy gameobjects LEVEL 2
    public GameObject crusader;
    public GameObject holyArcher;
    public GameObject paladin;
    public GameObject basicCleric;

    // enemy gameobjects LEVEL 3
    public GameObject frostWarrior;
    public GameObject frostArcher;
    public GameObject frostPaladin;
    public GameObject frostMage;

    // enemy gameobjects LEVEL 4
    public GameObject goon;
    public GameObject pistolWhipper;
    public GameObject trenchcoat;
    public GameObject magician;
    #endregion

    #region Active Enemy Counter
    // inidators etc
    public List<EnemyBase> enemyListAlive;
    /// <summary>
    /// An enemy enters this list when its death coroutine starts and leaves after the given delay,
    /// then joins enemyListDead unless its type is Neutral; LoadDelay replaces all three lists
    /// before each scene load.
    /// </summary>
    public List<EnemyBase> enemyListIsDying;

    // the enemy queue, death has been confirmed
    public List<EnemyBase> enemyListDead;
    // count enemy types
    // level 1
    [Space(10)]
    public int peasantCount;
    /// <summary>
    /// Each per-type count rises when SpawnRandomEnemy or SpawnEnemyFromCurrentFloor instantiates
    /// that type and falls in EnemyKilled without going below zero; ResetEnemyCounters zeroes all
    /// fifteen. The random spawner reads these to cap the heaviest type at 3 and the second type at
    /// 2.
    /// </summary>
    public int pitchforksCount;
    public int blacksmithCount;

    // level 2
    public int clericCount;
    public int crusaderCount;
    public int paladinCount;
    public int holyArcherCount;

    // level 3
    public int frostWarriorCount;
    public int frostArcherCount;
    public int frostPaladinCount;
    public int frostMageCount;

    // level 4
    public int goonCount;
    public int pistolWhipperCount;
    public int trenchcoatCount;
    public int magicianCount;
    #endregion

    #region Specific gametype stuff
    [Header("Specific Gametype Stuff")]
    public GM_ChargeStatue chargeStatue;
    #endregion

    #region SFX
    [Header("Sound Effects")]
    public GameSoundEffects soundEffetcs;

    #endregion  

    #region Tips and Info
    [Header("Tips")]
    [TextArea]
    public string[] tips;
    /// <summary>
    /// Scratch slot for the swaps in ShuffleTips.
    /// </summary>
    private string tipsTemporary;
    public int currentTip;
    public RelicInfoTextCloud generalInfoTextCloud;
    public SkillConfirmButton skillCOnfirmButton;
    #endregion

    #region Powerups
    // powerups
    [Header("Power Ups")]
    public GameObject energyDrop;
    public GameObject rewardKeyDrop;
    public Color[] hitColors;

    public PowerUpManager powerUpManager;
    #endregion
    #region Relics

    [Header("RELICS")]
    [Space(10)]
    public PlayerAttack playerAttack;
    public PlayerHealth playerHealth;
    public Skills skills;

    // references for relic/player effects
    public GameObject eventExplosion;
    public GameObject eventPlayerExplosion;
    public GameObject playerAbilityExplosion;

    public RelicInfoTextCloud relicInfoTextCloud;

    public bool isMakingDecision;

    public GameObject pickUpableRelic;
    public GameObject negativeRelicEffect;

    /// <summary>
    /// Each entry is split on newlines: GetRandomAvailableRelicID buckets a relic by the exact text
    /// at index 2 ("2", "0.5", "0.25" or "0.1"), GetRelicTexts replaces indexes 0, 1 and 3 with
    /// localized text, and the array length sizes runSettings.isRelicCursed, so it fixes the valid
    /// relic ID range.
    /// </summary>
    [TextArea(5, 10)]
    [Tooltip("name \ndescription \nbase value \nrarity " +
        "\n\tcommon = 2 " +
        "\n\tuncommon = 0.5 " +
        "\n\trare = 0.25 " +
        "\n\tepic = 0.1 " +
        "\nflavour")]
    public string[] relicNamesAndDescriptions;
    public string[] relicCurseDescriptions;
    /// <summary>
    /// Both value arrays and both sprite arrays are indexed by relic ID; GetRelicValue and
    /// GetRelicSprite choose the cursed entry when runSettings.isRelicCursed is set, and a normal
    /// value of -100 makes GetRelicTexts leave the name and description without value or curse
    /// markup.
    /// </summary>
    public float[] relicNormalValues;
    public float[] relicCursedValues;
    public Sprite[] relicSprites;
    public Sprite[] cursedRelicSprites;

    [TextArea(5, 10)]
    [Tooltip("Gem name \nActive description \nPassive description \nUpgrade description 1 \nUpgrade description 2 \nUpgrade description 3 \nUpgrade description 4")]
    public string[] gemDescriptionsAndUpgrades;
    public Sprite[] gemSprites;

    [Header("Player materials")]
    [Space(10)]
    public Material[] playerMaterials;
    /// <summary>
    /// Filled by SetOutfitQuestGoals as 20 outfit rows by 30 quest columns; only rows 0 to 2,
    /// columns 0 to 13, get nonzero goals, so UpdateQuestNumbers caps any positive progress in the
    /// other cells to zero.
    /// </summary>
    public int[,] outfitQuestGoals;
    #endregion

    [Header("Run Settings")]
    [Space(10)]
    public RunSettings runSettings;

    public bool wasHitThisRoom;

    /// <summary>
    /// Relic effects here call RelicProcked with the relic ID and 2f whenever a relic triggers.
    /// </summary>
    public ProckedRelics procketRelics;

    /// <summary>
    /// CheckForNewThings removes duplicates from this list and loads the NewStuff scene when
    /// anything is left.
    /// </summary>
    public List<int> newStuff;

    public int corruptedEnemiesSpawnedThisRoom = 0;
    public int[] gemMasteryHolder;

    // holder for special room enemy
    public GameObject treasureGoblin;

    public int currentRelicHuntRoom;
    public int currentHuntRoomRarity;

    public CollectableCloset collectableCloset;
    public Stairs roomStairs;

    /// <summary>
    /// At the end of a run CheckForNewThings picks LockerScene over WelcomeScreen when this is set,
    /// unless newStuff has entries.
    /// </summary>
    public bool quickRestart;

    public SteamIntegration steamIntegration;

    [Header("Relic Objects")]
    [Space(10)]
    public GameObject eventProjectile;
    public GameObject eventPlayerProjectile;
    public GameObject bigExplosion;
    public SpawnProps spawnProps;
    public GameObject[] allPropsNoTables;
    public GameObject phoenixExplosion;
    public GameObject playerBomb;
    public GameObject playerThrowingKnife;
    public GameObject poisonCloud;
    public Canvas mainCanvas;
    public GameObject loadingCanvas;

    public List<int> gemSpecificRelics;

    public bool nextTreasureIsGem;
    public bool nextTreasureIsBossTreasure;
    public bool isVictory;
    /// <summary>
    /// Copied into runSettings.runAvailableNegativeRelics each run as the pool for curse penalties,
    /// and excluded outright from GetRandomAvailableRelicID draws.
    /// </summary>
    public List<int> allNegativeRelics;

    #region Modifiers
    /// <summary>
    /// SetOutfitLockedRelics overwrites modifierRelics with a fixed list during Awake, so values
    /// set in the inspector do not last; each modifier ID is added to runDissabledRelics and is
    /// granted at run start when saveLoad.enabledModifiers has it enabled.
    /// </summary>
    [Space(10)]
    [Header("Modifiers")]
    public int[] modifierRelics;
    public int[] modifierDifficultyScores;
    #endregion

    /// <summary>
    /// LoadLevel starts a scene load only while this is false.
    /// </summary>
    public bool levelLoading;
    /// <summary>
    /// Guards Freeze so a second freeze cannot start and capture the already-zero time scale as the
    /// value to restore.
    /// </summary>
    bool isFrozen;
    /// <summary>
    /// Props destroyed since relic 23 last gave energy.
    /// </summary>
    int numOfDestroyedProps;
    /// <summary>
    /// True while a delayed rescan is pending, so a burst of destroyed props triggers one Scan.
    /// </summary>
    private bool isScanning;
    /// <summary>
    /// Kept so TimeScaleControl can stop the running lerp before starting another.
    /// </summary>
    private Coroutine timeScaleCoroutine;

    /// <summary>
    /// Flattens dungeonLevels into one int array with seven slots per room, room r field i at r * 7
    /// + i; with three rooms the array has 21 entries and room 2's field 6 sits at index 20. Each
    /// room array needs at least seven entries.
    /// </summary>
    private void OnApplicationQuit()
    {
        runSettings.dungeonLevelsSaver = new int[runSettings.dungeonLevels.Count * 7];

        for (int r = 0; r < runSettings.dungeonLevels.Count; r++)
        {
            for (int i = 0; i < 7; i++)
            {
                runSettings.dungeonLevelsSaver[r * 7 + i] = runSettings.dungeonLevels[r][i];
            }
        }
    }

    private void Awake()
    {
        // The first manager becomes the instance; any later copy destroys its own GameObject and
        // returns before it touches lists, input or save data.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }


        // This fills the lists that a new save reads; it runs again after saveLoad.AwakeCall, for the
        // loaded relics.
        SetOutfitLockedRelics();

        // Keeps the manager, and every component on its GameObject, across scene loads.
        DontDestroyOnLoad(gameObject);
        fading = GetComponent<Fading>();

        enemyListAlive = new List<EnemyBase>();
        enemyListIsDying = new List<EnemyBase>();
        enemyListDead = new List<EnemyBase>();

        ShuffleTips();

        SetOutfitQuestGoals();

        playerInput.actions.Enable();

        // LoadDelay calls LevelLoader.instance.LoadScene, so a loader is created from
        // loadingCanvas when none exists yet.
        if (LevelLoader.instance == null)
        {
            Instantiate(loadingCanvas);
        }

        Cursor.lockState = CursorLockMode.Confined;
        saveLoad.AwakeCall();
        SetOutfitLockedRelics();
        runSettings.OnEnableCall();
        // The zoom chosen in the settings (PlayerPrefsChanger "CameraZoom") is kept in PlayerPrefs.
        camSizeMode = PlayerPrefs.GetInt("CameraZoom");

        // Runs last so its resets override values just read by saveLoad.AwakeCall.
        LockStuffForPrologueBuild();
    }

    /// <summary>
    /// Columns 0 to 5 are kill goals compared with outfitKills in UpdateQuestNumbers, columns 6 and
    /// 7 have a goal of 1, and columns 8 to 10 and 11 to 13 are three goal tiers over one shared
    /// stat each. For example, outfit 1 with 1800 kills has 100, 250, 500, 1000 and 1500 met and
    /// shows 1800 of 2500 in column 5.
    /// </summary>
    private void SetOutfitQuestGoals()
    {
        // Created fresh, so any goal not set below is zero.
        outfitQuestGoals = new int[20, 30];

        outfitQuestGoals[0, 0] = 100;
        outfitQuestGoals[0, 1] = 250;
        outfitQuestGoals[0, 2] = 500;
        outfitQuestGoals[0, 3] = 1000;
        outfitQuestGoals[0, 4] = 1500;
        outfitQuestGoals[0, 5] = 2500;
        outfitQuestGoals[0, 6] = 1;
        outfitQuestGoals[0, 7] = 1;
        outfitQuestGoals[0, 8] = 100;
        outfitQuestGoals[0, 9] = 400;
        outfitQuestGoals[0, 10] = 1000;
        outfitQuestGoals[0, 11] = 100;
        outfitQuestGoals[0, 12] = 300;
        outfitQuestGoals[0, 13] = 1000;

        outfitQuestGoals[1, 0] = 100;
        outfitQuestGoals[1, 1] = 250;
        outfitQuestGoals[1, 2] = 500;
        outfitQuestGoals[1, 3] = 1000;
        outfitQuestGoals[1, 4] = 1500;
        outfitQuestGoals[1, 5] = 2500;
        outfitQuestGoals[1, 6] = 1;
        outfitQuestGoals[1, 7] = 1;
        outfitQuestGoals[1, 8] = 500;
        outfitQuestGoals[1, 9] = 2000;
        outfitQuestGoals[1, 10] = 5000;
        outfitQuestGoals[1, 11] = 300;
        outfitQuestGoals[1, 12] = 700;
        outfitQuestGoals[1, 13] = 1500;

        outfitQuestGoals[2, 0] = 100;
        outfitQuestGoals[2, 1] = 250;
        outfitQuestGoals[2, 2] = 500;
        outfitQuestGoals[2, 3] = 1000;
        outfitQuestGoals[2, 4] = 1500;
        outfitQuestGoals[2, 5] = 2500;
        outfitQuestGoals[2, 6] = 1;
        outfitQuestGoals[2, 7] = 1;
        outfitQuestGoals[2, 8] = 50;
        outfitQuestGoals[2, 9] = 200;
        outfitQuestGoals[2, 10] = 500;
        outfitQuestGoals[2, 11] = 100;
        outfitQuestGoals[2, 12] = 300;
        outfitQuestGoals[2, 13] = 1000;
    }

    public void LockStuffForPrologueBuild()
    {
        // quick and dirty save stuff on new prologue build
        if (isPrologue == true)
        {
            // Index 2 here is the outfit number, matching the third entry of the outfit lists
            // built in SetOutfitLockedRelics.
            saveLoad.unlockedOutfits[2] = false;
            saveLoad.outfitKills[2] = 0;
            // forest trees
            saveLoad.allStatsCounter[36] = 0;
            // time spent
            saveLoad.allStatsCounter[39] = 0;
            // runs attempted
            saveLoad.allStatsCounter[42] = 0;
            // complete quest count
            saveLoad.allStatsCounter[47] = 0;
            // alternies used count
            saveLoad.allStatsCounter[48] = 0;
            for (int w = 0; w < 30; w++)
            {
                saveLoad.outfitQuests[2, w] = 0;
            }

            // Reads runSettings.outfitSpecificRelics, which SetOutfitLockedRelics has built
            // earlier in Awake; only relics in outfit 2's list are relocked.
            for (int i = 0; i < saveLoad.unlockedRelics.Length; i++)
            {
                if (runSettings.outfitSpecificRelics[2].Contains(i))
                {
                    saveLoad.unlockedRelics[i] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the per-outfit relic ID tables in runSettings and the modifier, negative and gem
    /// relic lists, replacing any lists from an earlier call. Slots 0, 1 and 2 of each outer list
    /// stand for outfit numbers 0 to 2 and are looked up with runSettings.selectedOutfitNum.
    /// </summary>
    public void SetOutfitLockedRelics()
    {
        // The three empty lists only fix the outer count; each slot is replaced just below.
        runSettings.outfitDissabledRelics = new List<List<int>> { new List<int>(), new List<int>(), new List<int>() };

        // knight disses

        runSettings.outfitDissabledRelics[0] = new List<int>();

        // wizard disses

        runSettings.outfitDissabledRelics[1] = new List<int> { 34, 39 };

        // darkness disses

        runSettings.outfitDissabledRelics[2] = new List<int> { 0, 8, 11, 15, 18, 33, 34, 37, 39, 53, 57, 58, 59, 86 };

        // these are class specific relics

        runSettings.outfitSpecificRelics = new List<List<int>> { new List<int> { 1, 7, 20, 22, 44, 67, 79, 107, 108, 109, 110, 111, 112, 113, 116, 150, 196, 201, 228, 229 },
            new List<int>{ 29, 36, 40, 56, 78, 99, 100, 101, 102, 103, 104, 105, 106, 195, 197, 202, 230, 231, 232, 233 },
            new List<int>{ 77, 122, 123, 124, 125, 126, 127, 128, 129, 203, 204, 205, 206, 207, 208, 209, 234, 235, 236, 237 } };

        modifierRelics = new int[] { 248, 249, 250, 251, 252, 253, 254, 255, 239, 244, 240, 257, 241, 227, 242,243, 256, 245, 246, 247 };
        allNegativeRelics = new List<int> { 210, 211, 212, 213, 214, 215, 216, 217, 218, 219, 220, 221, 222, 223, 224, 225 };
        gemSpecificRelics = new List<int> { 87, 88, 89, 90, 91, 92, 93, 94, 95, 96, 97, 98, 130, 131, 132, 133, 134, 135, 136, 137, 138, 139, 140, 141 };

        // Owning the first relic of a gem block unlocks the next two: 87 gives 88 and 89, 93 gives
        // 94 and 95, 130 gives 131 and 132, 136 gives 137 and 138. These are the same blocks that
        // UnlockGemSpecificRelics frees per gem.
        if(saveLoad.unlockedRelics[87] > 0)
        {
            saveLoad.unlockedRelics[88] = 1;
            saveLoad.unlockedRelics[89] = 1;
        }
        if (saveLoad.unlockedRelics[93] > 0)
        {
            saveLoad.unlockedRelics[94] = 1;
            saveLoad.unlockedRelics[95] = 1;
        }
        if (saveLoad.unlockedRelics[130] > 0)
        {
            saveLoad.unlockedRelics[131] = 1;
            saveLoad.unlockedRelics[132] = 1;
        }
        if (saveLoad.unlockedRelics[136] > 0)
        {
            saveLoad.unlockedRelics[137] = 1;
            saveLoad.unlockedRelics[138] = 1;
        }
    }

    /// <summary>
    /// Builds the exclusion lists for one run: runDissabledRelics starts with all 24 gem-specific
    /// relics plus 226, 227 and 238, then gets demo-build extras and every modifier relic, so
    /// GetRandomAvailableRelicID skips them; UnlockGemSpecificRelics later frees one gem's block at
    /// a time.
    /// </summary>
    public void SetRunDissabledRelics()
    {
        // relics that are collected during the run that should be dissabled
        runSettings.runDissabledRelics = new List<int> { 87, 88, 89, 90, 91, 92, 93, 94, 95, 96, 97, 98, 130, 131, 132, 133, 134, 135, 136, 137, 138, 139, 140, 141, 226, 227, 238 };
        runSettings.bossUnavailableRelics = new List<int> { 161, 180 };

        runSettings.relicHuntDissabledRelics = new List<int> { 161, 180 };

        // A copy, so removing drawn penalties from the run pool leaves allNegativeRelics intact.
        runSettings.runAvailableNegativeRelics = new List<int>(allNegativeRelics);
        // Outfit 2 starts without 215 and 219 as possible penalties; 215 lowers extraMaxEnergy in
        // OnPickUpRelics.
        if (runSettings.selectedOutfitNum == 2)
        {
            runSettings.runAvailableNegativeRelics.Remove(215);
            runSettings.runAvailableNegativeRelics.Remove(219);
        }

        if (isDemoBuild == true)
        {
            // The demo build also keeps relics 8, 39 and 45 out of random draws.
            runSettings.runDissabledRelics.Add(8);
            runSettings.runDissabledRelics.Add(39);
            runSettings.runDissabledRelics.Add(45);
        }

        for (int r = 0; r < modifierRelics.Length; r++)
        {
            runSettings.runDissabledRelics.Add(modifierRelics[r]);
        }
    }

    /// <summary>
    /// Frees one six-relic block for random draws: gem 0 gives 87 to 92, 1 gives 93 to 98, 2 gives
    /// 130 to 135, 3 gives 136 to 141. Any other ID changes nothing, and List.Remove on an absent
    /// ID just returns false, so a repeat call leaves the list as it is. 226, 227 and 238 stay
    /// excluded.
    /// </summary>
    public void UnlockGemSpecificRelics(int gemID)
    {
        switch (gemID)
        {
            case 0:
                runSettings.runDissabledRelics.Remove(87);
                runSettings.runDissabledRelics.Remove(88);
                runSettings.runDissabledRelics.Remove(89);
                runSettings.runDissabledRelics.Remove(90);
                runSettings.runDissabledRelics.Remove(91);
                runSettings.runDissabledRelics.Remove(92);
                break;

            case 1:
                runSettings.runDissabledRelics.Remove(93);
                runSettings.runDissabledRelics.Remove(94);
                runSettings.runDissabledRelics.Remove(95);
                runSettings.runDissabledRelics.Remove(96);
                runSettings.runDissabledRelics.Remove(97);
                runSettings.runDissabledRelics.Remove(98);
                break;

            case 2:
                runSettings.runDissabledRelics.Remove(130);
                runSettings.runDissabledRelics.Remove(131);
                runSettings.runDissabledRelics.Remove(132);
                runSettings.runDissabledRelics.Remove(133);
                runSettings.runDissabledRelics.Remove(134);
                runSettings.runDissabledRelics.Remove(135);
                break;

            case 3:
                runSettings.runDissabledRelics.Remove(136);
                runSettings.runDissabledRelics.Remove(137);
                runSettings.runDissabledRelics.Remove(138);
                runSettings.runDissabledRelics.Remove(139);
                runSettings.runDissabledRelics.Remove(140);
                runSettings.runDissabledRelics.Remove(141);
                break;
        }
    }

    // shuffle tips for a main screen
    public void ShuffleTips()
    {
        // Each position swaps with a random index anywhere in the array (the int Random.Range
        // excludes its upper bound), so every index stays in range; an empty tips array skips the
        // loop.
        for (int i = 0; i < tips.Length; i++)
        {
            int rand = Random.Range(0, tips.Length);
            tipsTemporary = tips[rand];
            tips[rand] = tips[i];
            tips[i] = tipsTemporary;
        }
    }

    // this is called upon the loading of a new level
    public void ResetEnemyCounters()
    {
        // level 1
        peasantCount = 0;
        pitchforksCount = 0;
        blacksmithCount = 0;

        // level 2
        clericCount = 0;
        crusaderCount = 0;
        paladinCount = 0;
        holyArcherCount = 0;

        // level 3
        frostWarriorCount = 0;
        frostArcherCount = 0;
        frostPaladinCount = 0;
        frostMageCount = 0;

        // level 4
        goonCount = 0;
        pistolWhipperCount = 0;
        trenchcoatCount = 0;
        magicianCount = 0;
    }

    #region Enemy death counter
    // lets merge enemyDead bleh bleh
    public void EnemyDeadDelay(float delay, EnemyBase thisEnemy)
    {
        // StartCoroutine runs the coroutine up to its first yield before returning, so the enemy
        // has already left enemyListAlive and the on-kill relics have rolled before the energy
        // drop chance is rolled.
        StartCoroutine(enemyDeadDelayIEnum(delay, thisEnemy));
        SpawnPowerUps(thisEnemy.transform.position);
    }

    /// <summary>
    /// Phase one, right away: moves the enemy from alive to dying and rolls each owned on-kill
    /// relic independently, so several can fire for one death. Phase two, after delay seconds of
    /// scaled time: drops it from dying and queues it as dead.
    /// </summary>
    IEnumerator enemyDeadDelayIEnum(float delay, EnemyBase thisEnemy)
    {
        
        enemyListAlive.Remove(thisEnemy);
        enemyListIsDying.Add(thisEnemy);
        if (chargeStatue)
        {
            chargeStatue.SpawnParticles(thisEnemy.transform.position);
        }

        // Relic values act as percent chances: with a value of 15, Random.Range(0f, 100f) falls
        // below 15 about 15 times in 100. The explosion appears slightly above the body with a
        // small sideways jitter.
        if(runSettings.currentRelics.Contains(26) && Random.Range(0f, 100f) < instance.GetRelicValue(26))
        {
            Instantiate(eventPlayerExplosion, thisEnemy.transform.position + new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(0.2f, 0.4f),0), Quaternion.identity);
            instance.procketRelics.RelicProcked(26, 2f);
        }

        // Only fires when the last hit's label is exactly "PlayerProjectileRanged".
        if(runSettings.currentRelics.Contains(19) && thisEnemy.lastDamagedBy == "PlayerProjectileRanged" && Random.Range(0f,100f) < GetRelicValue(19))
        {
            playerAttack.ChangeEnergyAmount(1);
            procketRelics.RelicProcked(19, 2f);
        }

        // Relics 1 and 67 both call SpawnZombie, differing in the bool passed, and each rolls on
        // its own.
        if(runSettings.currentRelics.Contains(1) && Random.Range(0f, 100f) <= GetRelicValue(1))
        {
            skills.SpawnZombie(thisEnemy.transform.position, false);
            procketRelics.RelicProcked(1, 2f);
        }

        if(runSettings.currentRelics.Contains(67) && Random.Range(0f, 100f) <= GetRelicValue(67))
        {
            skills.SpawnZombie(thisEnemy.transform.position, true);
            procketRelics.RelicProcked(67, 2f);
        }

        yield return new WaitForSeconds(delay);

        enemyListIsDying.Remove(thisEnemy);

        // The Contains check keeps a body from being queued twice if its death is reported again,
        // and Neutral enemies never reach the dead queue.
        if (!enemyListDead.Contains(thisEnemy) && thisEnemy.enemyType != EnemyBase.EnemyType.Neutral)
        {
            enemyListDead.Add(thisEnemy);
        }
    }
    #endregion
    #region Blood spawn
    /// <summary>
    /// Blood effects come from the shared Pooler rather than new instances made here.
    /// </summary>
    public void SpawnBlood(Vector3 hitterPossition, Vector3 victimPosition, Vector3 plusSpawnPosition, Color32 color)
    {
        Pooler.instance.BloodSquirt(hitterPossition, victimPosition, plusSpawnPosition, color);
    }
    #endregion

    #region Level Management
    /// <summary>
    /// End-of-run bookkeeping: quest progress is refreshed, victory or defeat is counted as stat 78
    /// or 77, statCounter runs its own check, and newStuff is deduplicated. The next scene is
    /// NewStuff if anything is listed, else LockerScene on a quick restart, else WelcomeScreen,
    /// each with its own music change.
    /// </summary>
    public void CheckForNewThings()
    {
        UpdateQuestNumbers();

        if(isVictory)
        {
            statCounter.StatChange(78, 1);
        }
        else
        {
            statCounter.StatChange(77, 1);
        }

        statCounter.CheckForNewThings();
        newStuff = newStuff.Distinct().ToList();

        if (newStuff.Count > 0)
        {
            LoadLevel("NewStuff");
        }
        else if (quickRestart == true)
        {
            LoadLevel("LockerScene");
            instance.musicManager.ChangeClip("MenuMusic", 1);
            instance.musicManager.ChangeSnapShot(2, 1.5f);
        }
        else
        {
            instance.musicManager.ChangeSnapShot(1, 1);
            instance.musicManager.ChangeClip("MenuMusic", 1);
            LoadLevel("WelcomeScreen");
        }
    }

    /// <summary>
    /// Resets runSettings for a fresh run and saves it. Enabled modifiers are added and applied
    /// before SetPlayerMaxHP so their HP scaling counts, the max level is settled before
    /// CheckAndUnlockImportantRelics reads it, and true marks a saved run for the continue button.
    /// </summary>
    public void SetNewRunSettings(bool saveRunSettings)
    {
        // COINS
        runSettings.coins = saveLoad.prevCoinCount;
        // Clearing prevCoinCount right after the carry-over means a second reset does not grant
        // those coins again.
        saveLoad.prevCoinCount = 0;
        currency.coinsThisRound = 0;

        // ETC
        runSettings.currentRelics = new List<int>();
        runSettings.currentEnergy = 0;
        runSettings.dungeonLevels = new List<int[]>();

        // Modifier relics become ordinary owned relics and go through OnPickUpRelics for any
        // pickup effect.
        for (int r = 0; r < modifierRelics.Length; r++)
        {
            if(saveLoad.enabledModifiers[modifierRelics[r]] == true)
            {
                runSettings.currentRelics.Add(modifierRelics[r]);
                OnPickUpRelics(modifierRelics[r]);
            }
        }

        SetPlayerMaxHP();
        Pooler.instance.ResetCrystalProjectiles();

        // The run starts at full health of whatever SetPlayerMaxHP just computed.
        runSettings.playerHealthHolder = runSettings.playerMaxHP;
        runSettings.enemiesKilledThisRound = 0;
        runSettings.piggyBroken = false;
        runSettings.levelNumber = 1;
        runSettings.freeUpgrades = 0;

        runSettings.extraLives = 0;
        redPaintDamage = false;

        runSettings.hasPhoenixEgg = false;

        // Outfit 1 gains 10 extra max energy; its currentEnergy bump is overwritten below, so it
        // starts at 20 + 10 = 30 unless relic 241 changes the extra.
        runSettings.extraMaxEnergy = 0;
        // outfit specific stuff
        if (runSettings.selectedOutfitNum == 1)
        {
            runSettings.extraMaxEnergy += 10;
            runSettings.currentEnergy += 10;
        }

        // Outfit 2 starts with 6 soul HP and no energy, soul HP scaled up by relic 249 and down by
        // 244 in percent; with 249 at 50, 6 becomes 9. Relic 241 adds ceil((20 + extra) × value%)
        // max energy for outfit 2 and takes the same amount away for the others: with extra 0 and
        // value 25 that is 5, so another outfit starts with 15 energy.
        if(runSettings.selectedOutfitNum == 2)
        {
            runSettings.playerSoulHP = 6;
            if (runSettings.currentRelics.Contains(249))
            {
                runSettings.playerSoulHP = Mathf.RoundToInt(runSettings.playerSoulHP * (1 + (instance.GetRelicValue(249) * 0.01f)));
            }

            if (runSettings.currentRelics.Contains(244))
            {
                runSettings.playerSoulHP = Mathf.RoundToInt(runSettings.playerSoulHP * (1 - (instance.GetRelicValue(244) * 0.01f)));
            }

            if (runSettings.currentRelics.Contains(241))
            {
                runSettings.extraMaxEnergy += Mathf.CeilToInt((20 + runSettings.extraMaxEnergy) * (instance.GetRelicValue(241) * 0.01f));
            }

            runSettings.currentEnergy = 0;
        }
        else
        {
            runSettings.playerSoulHP = 0;

            if (runSettings.currentRelics.Contains(241))
            {
                runSettings.extraMaxEnergy -= Mathf.CeilToInt((20 + runSettings.extraMaxEnergy) * (instance.GetRelicValue(241) * 0.01f));
            }

            runSettings.currentEnergy = 20 + runSettings.extraMaxEnergy;
        }

        runSettings.playerTemporaryHP = 0;

        runSettings.bossTelegraphed = false;
        runSettings.treasureGolbinsSpawned = 0;
        runSettings.roomsClearedThisRun = 0;

        currentRelicHuntRoom = 0;
        currentHuntRoomRarity = 0;
        corruptedEnemiesSpawnedThisRoom = 0;
        runSettings.attacksShot = 0;
        statCounter.defeatedHardRooms = new List<int>();
        statCounter.numberOfDifferentBeatenHardRooms = 0;
        statCounter.loyaltyCardCounter = 0;

        runSettings.extraUpgrades = new int[10];
        runSettings.currentPlayerLevel = 0;
        runSettings.currentXp = 0;
        runSettings.nextLevelReady = false;
        runSettings.playerMaxLevel = 2;

        // reset last run gem upgrades for this run
        for (int i = 4; i < saveLoad.unlockedGems.Length; i++)
        {
            // Only the first four entries carry over between runs; they drive the level cap below.
            saveLoad.unlockedGems[i] = -1;
        }

        // Each of the first four gems that is unlocked (above -1) moves playerMaxLevel one step
        // along 2, 4, 6, 7, stopping at 7: no gems gives 2, one gives 4, two give 6, three or four
        // give 7.
        for (int i = 0; i < 4; i++)
        {
            if(saveLoad.unlockedGems[i] > -1)
            {
                switch (runSettings.playerMaxLevel)
                {
                    case 2:
                        runSettings.playerMaxLevel = 4;
                        break;

                    case 4:
                        runSettings.playerMaxLevel = 6;
                        break;

                    case 6:
                        runSettings.playerMaxLevel = 7;
                        break;
                    case 7:
                        runSettings.playerMaxLevel = 7;
                        break;
                }
               
            }
        }

        // Every equipped gem slot starts the run empty as -1.
        for (int r = 0; r < runSettings.equipedGems.Length; r++)
        {
            runSettings.equipedGems[r] = -1;
        }

        if (runSettings.playerMaxLevel > 11)
        {
            runSettings.playerMaxLevel = 11;
        }

        // Must follow the level ladder, since its unlock tiers are chosen from playerMaxLevel.
        CheckAndUnlockImportantRelics();

        // curse things
        runSettings.isRelicCursed = new bool[relicNamesAndDescriptions.Length];
        // isRelicCursed was just sized to the relic description table, giving each relic ID one
        // flag; GetRelicValue, GetRelicSprite and GetRelicTexts index it by relic ID.
        for (int r = 0; r < runSettings.isRelicCursed.Length; r++)
        {
            runSettings.isRelicCursed[r] = false;
        }

        runSettings.currentCurse = 0;
        runSettings.currentBarDebuffRemoveCost = 40;
        runSettings.currentBarRefreshCost = 25;

        // fuck shop roll off
        runSettings.numberOfSoulRecyclerProcks = 0;

        // twitch things
        runSettings.twitchSpawnVotes = new int[3];

        // music things
        musicManager.ShuffleMusicOrder();

        // enable/disable continue button
        if (saveRunSettings == true)
        {
            // hasSavedRun decides in WelcomeScreenPlay whether Play goes to LevelSelect or
            // LockerScene; LoadLevel("Tutorial") starts its run with false.
            saveLoad.hasSavedRun = true;
        }
        else
        {
            saveLoad.hasSavedRun = false;
        }

        // friend of the devil
        runSettings.bossCallForwardCounter = (int)instance.GetRelicValue(245);

        nextTreasureIsGem = false;
        isVictory = false;

        // Saved last so the stored run holds every reset above.
        runSettings.SaveRunSettings();
    }

    /// <summary>
    /// Unlocks outfit-specific relics for each unlocked outfit in cumulative tiers by
    /// runSettings.playerMaxLevel: 0 or more, 5 or more, 8 or more and 10 or more; the lowest tier
    /// has no outfit 0 entries. With playerMaxLevel 6 and outfit 1 unlocked, relics 56, 100, 102,
    /// 105, 29, 36, 99 and 106 are set. Each ID set here is in that outfit's outfitSpecificRelics
    /// list, and nothing is relocked.
    /// </summary>
    void CheckAndUnlockImportantRelics()
    {

        if(runSettings.playerMaxLevel >= 0)
        {
            if (saveLoad.unlockedOutfits[1] == true)
            {
                saveLoad.unlockedRelics[56] = 1;
                saveLoad.unlockedRelics[100] = 1;
                saveLoad.unlockedRelics[102] = 1;
                saveLoad.unlockedRelics[105] = 1;
            }
            if (saveLoad.unlockedOutfits[2] == true)
            {
                saveLoad.unlockedRelics[124] = 1;
                saveLoad.unlockedRelics[125] = 1;
                saveLoad.unlockedRelics[126] = 1;
                saveLoad.unlockedRelics[129] = 1;
            }
        }

        if (runSettings.playerMaxLevel >= 5)
        {
            if (saveLoad.unlockedOutfits[0] == true)
            {
                saveLoad.unlockedRelics[7] = 1;
                saveLoad.unlockedRelics[109] = 1;
                saveLoad.unlockedRelics[110] = 1;
                saveLoad.unlockedRelics[196] = 1;
            }
            if (saveLoad.unlockedOutfits[1] == true)
            {
                saveLoad.unlockedRelics[29] = 1;
                saveLoad.unlockedRelics[36] = 1;
                saveLoad.unlockedRelics[99] = 1;
                saveLoad.unlockedRelics[106] = 1;
            }
            if (saveLoad.unlockedOutfits[2] == true)
            {
                saveLoad.unlockedRelics[122] = 1;
                saveLoad.unlockedRelics[123] = 1;
                saveLoad.unlockedRelics[128] = 1;
                saveLoad.unlockedRelics[204] = 1;
            }
        }

        if (runSettings.playerMaxLevel >= 8)
        {
            if (saveLoad.unlockedOutfits[0] == true)
            {
                saveLoad.unlockedRelics[1] = 1;
                saveLoad.unlockedRelics[107] = 1;
                saveLoad.unlockedRelics[113] = 1;
                saveLoad.unlockedRelics[150] = 1;
            }
            if (saveLoad.unlockedOutfits[1] == true)
            {
                saveLoad.unlockedRelics[40] = 1;
                saveLoad.unlockedRelics[103] = 1;
                saveLoad.unlockedRelics[104] = 1;
                saveLoad.unlockedRelics[195] = 1;
            }
            if (saveLoad.unlockedOutfits[2] == true)
            {
                saveLoad.unlockedRelics[203] = 1;
                saveLoad.unlockedRelics[206] = 1;
                saveLoad.unlockedRelics[207] = 1;
                saveLoad.unlockedRelics[209] = 1;
            }
        }

        if(runSettings.playerMaxLevel >= 10)
        {
            if (saveLoad.unlockedOutfits[0] == true)
            {
                saveLoad.unlockedRelics[22] = 1;
                saveLoad.unlockedRelics[108] = 1;
                saveLoad.unlockedRelics[201] = 1;
            }
            if (saveLoad.unlockedOutfits[1] == true)
            {
                saveLoad.unlockedRelics[101] = 1;
                saveLoad.unlockedRelics[197] = 1;
                saveLoad.unlockedRelics[202] = 1;
            }
            if (saveLoad.unlockedOutfits[2] == true)
            {
                saveLoad.unlockedRelics[127] = 1;
                saveLoad.unlockedRelics[205] = 1;
                saveLoad.unlockedRelics[208] = 1;
            }
        }
    }

    /// <summary>
    /// Recomputes playerMaxHP from scratch from the owned relics and outfit, so repeated calls give
    /// the same result. Base 6 is scaled by relic 249 (up) and 244 (down) in percent, each step
    /// rounded with RoundToInt, which sends halves to even: with both at 50, 6 becomes 9 and then
    /// 4.5, which rounds to 4.
    /// </summary>
    public void SetPlayerMaxHP()
    {
        runSettings.playerMaxHP = 6;

        if (runSettings.currentRelics.Contains(249))
        {
            runSettings.playerMaxHP = Mathf.RoundToInt(runSettings.playerMaxHP * (1 + (instance.GetRelicValue(249) * 0.01f)));
        }

        if (runSettings.currentRelics.Contains(244))
        {
            runSettings.playerMaxHP = Mathf.RoundToInt(runSettings.playerMaxHP * (1 - (instance.GetRelicValue(244) * 0.01f)));
        }

        // Relic 86 forces 0 and relic 120 forces 1 for outfits other than 2; both return before
        // the flat bonuses below, so those never add to them.
        if (runSettings.currentRelics.Contains(86))
        {
            runSettings.playerMaxHP = 0;
            return;
        }
        else if(runSettings.currentRelics.Contains(120))
        {
            if (runSettings.selectedOutfitNum != 2)
            {
                runSettings.playerMaxHP = 1;
                return;
            }
        }

        // outfit specific stuff
        if (runSettings.selectedOutfitNum == 1)
        {
            // Outfit 1 restarts from 4 and is rescaled, dropping the 6-based result; outfit 2 is
            // set to 0 below and only the flat relic bonuses apply to it.
            runSettings.playerMaxHP = 4;

            if (runSettings.currentRelics.Contains(249))
            {
                runSettings.playerMaxHP = Mathf.RoundToInt(runSettings.playerMaxHP * (1 + (instance.GetRelicValue(249) * 0.01f)));
            }

            if (runSettings.currentRelics.Contains(244))
            {
                runSettings.playerMaxHP = Mathf.RoundToInt(runSettings.playerMaxHP * (1 - (instance.GetRelicValue(244) * 0.01f)));
            }
        }

        if (runSettings.selectedOutfitNum == 2)
        {
            runSettings.playerMaxHP = 0;
        }

        // Flat adjustments after the base: relic 0 adds its value, 11 takes 2, 34 adds its value,
        // and 39 adds its value per dungeon level, so 39 at 1 on level 3 gives +3. Outfit 0 with
        // 249 at 50 and relic 11 ends at 9 - 2 = 7.
        if (runSettings.currentRelics.Contains(0))
        {
            runSettings.playerMaxHP += Mathf.RoundToInt(GetRelicValue(0));
        }

        if (runSettings.currentRelics.Contains(11))
        {
            runSettings.playerMaxHP -= 2;
        }

        if (runSettings.currentRelics.Contains(34))
        {
            runSettings.playerMaxHP += Mathf.RoundToInt(instance.GetRelicValue(34));
        }

        if (runSettings.currentRelics.Contains(39))
        {
            runSettings.playerMaxHP += runSettings.levelNumber * Mathf.RoundToInt(instance.GetRelicValue(39));
        }
    }

    #region Enemies kill counter
    /// <summary>
    /// Counts one kill for the current outfit on every call, whatever the type. Types 1 to 15 lower
    /// that type's live count and add its per-type stat only when the count is above zero. Type 100
    /// counts separately as stat 24. Any type below 100, unmatched ones included, adds to global
    /// stat 0, the outfit's stat 34, 35 or 36, and enemiesKilledThisRound. Kill types use one
    /// global numbering: a crusader is type 5 though SpawnEnemyFromCurrentFloor spawns it as floor
    /// 2 enemy 1.
    /// </summary>
    public void EnemyKilled(int type)
    {
        // type 100 and over - non-regular kills
        saveLoad.outfitKills[runSettings.selectedOutfitNum] += 1;

        switch (type)
        {
            // level 1
            case 1:
                if (peasantCount > 0)
                {
                    peasantCount--; 
                    // Types 1 to 7 feed stats 3 to 9 and types 8 to 15 feed stats 26 to 33, one
                    // stat per type.
                    statCounter.StatChange(3, 1);
                }
                break;
            
            case 2:
                if (pitchforksCount > 0)
                {
                    pitchforksCount--;
                    statCounter.StatChange(4, 1);
                }
                break;
            
            case 3:
                if (blacksmithCount > 0)
                {
                    blacksmithCount--;
                    statCounter.StatChange(5, 1);
                }
                break;

            // level 2
            case 4:
                if (clericCount > 0)
                {
                    clericCount--;
                    statCounter.StatChange(6, 1);
                }
                break;
            
            case 5:
                if (crusaderCount > 0)
                {
                    crusaderCount--;
                    statCounter.StatChange(7, 1);
                }
                break;
            
            case 6:
                if (paladinCount > 0)
                {
                    paladinCount--;
                    statCounter.StatChange(8, 1);
                }
                break;
            
            case 7:
                if (holyArcherCount > 0)
                {
                    holyArcherCount--;
                    statCounter.StatChange(9, 1);
                }
                break;
            
            // level 3
            case 8:
                if (frostWarriorCount > 0)
                {
                    frostWarriorCount--;
                    statCounter.StatChange(26, 1);
                }
                break;
            
            case 9:
                if (frostArcherCount > 0)
                {
                    frostArcherCount--;
                    statCounter.StatChange(27, 1);
                }
                break;
            
            case 10:
                if (frostPaladinCount > 0)
                {
                    frostPaladinCount--;
                    statCounter.StatChange(28, 1);
                }
                break;
            
            case 11:
                if (frostMageCount > 0)
                {
                    frostMageCount--;
                    statCounter.StatChange(29, 1);
                }
                break;
            
            // level 4
            case 12:
                if (goonCount > 0)
                {
                    goonCount--;
                    statCounter.StatChange(30, 1);
                }
                break;
            
            case 13:
                if (pistolWhipperCount > 0)
                {
                    pistolWhipperCount--;
                    statCounter.StatChange(31, 1);
                }
                break;
            
            case 14:
                if (trenchcoatCount > 0)
                {
                    trenchcoatCount--;
                    statCounter.StatChange(32, 1);
                }
                break;
            
            case 15:
                if (magicianCount > 0)
                {
                    magicianCount--;
                    statCounter.StatChange(33, 1);
                }
                break;

            // Specials
            case 100:
                // Special kills skip the global counter and enemiesKilledThisRound; the
                // achievement check reads the lifetime stat after it has been raised.
                statCounter.StatChange(24, 1);

                if(isSteamBuild == true)
                {
                    if(saveLoad.allStatsCounter[24] >= 10)
                    {
                        steamIntegration.UnlockAchievement("ACH_Kill10TreasureGoblins");
                    }
                }
                break;
        }

        if (type < 100)
        {
            // global
            statCounter.StatChange(0, 1);
            // outfit specific
            if (runSettings.selectedOutfitNum == 0)
            {
                statCounter.StatChange(34, 1);
            }
            else if (runSettings.selectedOutfitNum == 1)
            {
                statCounter.StatChange(35, 1);
            }
            else if (runSettings.selectedOutfitNum == 2)
            {
                statCounter.StatChange(36, 1);
            }

            runSettings.enemiesKilledThisRound++;

            // Each threshold is checked on every kill, so once it is reached the unlock call
            // repeats on later kills.
            if(isSteamBuild == true)
            {
                if (saveLoad.allStatsCounter[0] >= 500)
                {
                    steamIntegration.UnlockAchievement("ACH_Kill500Minions");
                }

                if (saveLoad.allStatsCounter[0] >= 1000)
                {
                    steamIntegration.UnlockAchievement("ACH_Kill1000Minions");
                }

                if (saveLoad.allStatsCounter[0] >= 10000)
                {
                    steamIntegration.UnlockAchievement("ACH_Kill10000Minions");
                }
            }
        }
    }

    /// <summary>
    /// Undoes part of a kill: enemiesKilledThisRound drops on every call, even for types outside 1
    /// to 15, while stats and outfitKills stay as they were.
    /// </summary>
    public void EnemyRevived(int type)
    {
        runSettings.enemiesKilledThisRound--;
        switch (type)
        {
            // level 1
            case 1:
                if (peasantCount > 0)
                {
                    peasantCount++;
                }
                break;

            case 2:
                if (pitchforksCount > 0)
                {
                    pitchforksCount++;
                }
                break;

            case 3:
                if (blacksmithCount > 0)
                {
                    blacksmithCount++;
                }
                break;

            // level 2
            case 4:
                if (clericCount > 0)
                {
                    clericCount++;
                }
                break;

            case 5:
                if (crusaderCount > 0)
                {
                    crusaderCount++;
                }
                break;

            case 6:
                if (paladinCount > 0)
                {
                    paladinCount++;
                }
                break;

            case 7:
                if (holyArcherCount > 0)
                {
                    holyArcherCount++;
                }
                break;

            // level 3
            case 8:
                if (frostWarriorCount > 0)
                {
                    frostWarriorCount++;
                }
                break;

            case 9:
                if (frostArcherCount > 0)
                {
                    frostArcherCount++;
                }
                break;

            case 10:
                if (frostPaladinCount > 0)
                {
                    frostPaladinCount++;
                }
                break;

            case 11:
                if (frostMageCount > 0)
                {
                    frostMageCount++;
                }
                break;

            // level 4
            case 12:
                if (goonCount > 0)
                {
                    goonCount++;
                }
                break;

            case 13:
                if (pistolWhipperCount > 0)
                {
                    pistolWhipperCount++;
                }
                break;

            case 14:
                if (trenchcoatCount > 0)
                {
                    trenchcoatCount++;
                }
                break;

            case 15:
                if (magicianCount > 0)
                {
                    magicianCount++;
                }
                break;
        }
    }
    #endregion

    // load a new scene
    public void LoadLevel(string levelName)
    {
        // A Tutorial request starts a fresh, unsaved run before the loading check, so the reset
        // happens even when another load is under way.
        if(levelName == "Tutorial")
        {
            SetNewRunSettings(false);
        }
        // if no level is not loading
        if (levelLoading == false)
        {
            StartCoroutine(LoadDelay(levelName));
        }
    }

    /// <summary>
    /// Chooses the first scene from the save: tutorialNum 0 plays the cutscenes, 1 plays the
    /// tutorial, and other values go to LevelSelect when a run is saved or to LockerScene
    /// otherwise. tutorialNum is read from a SaveLoad on this GameObject, while hasSavedRun comes
    /// from the saveLoad field.
    /// </summary>
    public void WelcomeScreenPlay()
    {
        SaveLoad sL = GetComponent<SaveLoad>();
        if (sL.tutorialNum == 0)
        {           
            LoadLevel("CutScenes");
            musicManager.ChangeSnapShot(1, 1f);
            musicManager.ChangeClip("CutsceneMusic", 1);
        }
        else if (sL.tutorialNum == 1)
        {
            LoadLevel("Tutorial");
            musicManager.ChangeSnapShot(5, 1.5f);
        }
        else
        {
            if (saveLoad.hasSavedRun)
            {
                LoadLevel("LevelSelect");
                musicManager.ChangeClip("GameMusic", 1);
            }
            else
            {
                LoadLevel("LockerScene");
                musicManager.ChangeSnapShot(2, 1.5f);
            }
        }
    }

    /// <summary>
    /// New lists drop references to the old scene's enemies before it unloads; the end-of-frame
    /// wait lets the current frame finish before LevelLoader takes over. Relies on
    /// LevelLoader.instance, which Awake creates when missing.
    /// </summary>
    IEnumerator LoadDelay(string levelName)
    {
        enemyListAlive = new List<EnemyBase>();
        enemyListIsDying = new List<EnemyBase>();
        enemyListDead = new List<EnemyBase>();

        yield return new WaitForEndOfFrame();

        LevelLoader.instance.LoadScene(levelName);
    }
    #endregion
    #region Spawm effects
    public void SetTargetIndicator(Vector3 position, Transform parent)
    {
        Instantiate(targetIndicator, position, Quaternion.identity, parent);
    }
    #endregion
    #region Enemy spawning
    /// <summary>
    /// Draws one number in [0, 1] and picks an enemy for runSettings.levelNumber, raising its count
    /// and parenting it when parent is given. Without caps, floors 2 to 4 give about 15% heavy
    /// (above 0.85), 25% second (above 0.6), 15% third (above 0.45) and 45% base; floor 1 has no
    /// second tier, so 15, 40 and 45. A capped roll falls to the next tier: 0.9 with three paladins
    /// gives a cleric if fewer than two exist. Other levels spawn nothing.
    /// </summary>
    public void SpawnRandomEnemy(Vector3 spawnPosition, Transform parent = null)
    {
        float rand = Random.Range(0f, 1f);
        GameObject spawnedEnemy;

        switch (runSettings.levelNumber)
        {
            case 1:
                if (rand > 0.85f && blacksmithCount < 3)
                {
                    spawnedEnemy = Instantiate(blackSmith, spawnPosition, Quaternion.identity);
                    blacksmithCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (rand > 0.45f)
                {
                    spawnedEnemy = Instantiate(pitchforksGuy, spawnPosition, Quaternion.identity);
                    pitchforksCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else
                {
                    spawnedEnemy = Instantiate(shovelPeasant, spawnPosition, Quaternion.identity);
                    peasantCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                break;

            case 2:
                if (rand > 0.85f && paladinCount < 3)
                {
                    spawnedEnemy = Instantiate(paladin, spawnPosition, Quaternion.identity);
                    paladinCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (rand > 0.6 && clericCount < 2)
                {
                    spawnedEnemy = Instantiate(basicCleric, spawnPosition, Quaternion.identity);
                    clericCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (rand > 0.45f)
                {
                    spawnedEnemy = Instantiate(holyArcher, spawnPosition, Quaternion.identity);
                    holyArcherCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else
                {
                    spawnedEnemy = Instantiate(crusader, spawnPosition, Quaternion.identity);
                    crusaderCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                break;

            case 3:
                if (rand > 0.85f && frostPaladinCount < 3)
                {
                    spawnedEnemy = Instantiate(frostPaladin, spawnPosition, Quaternion.identity);
                    frostPaladinCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (rand > 0.6 && frostMageCount < 2)
                {
                    spawnedEnemy = Instantiate(frostMage, spawnPosition, Quaternion.identity);
                    frostMageCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (rand > 0.45f)
                {
                    spawnedEnemy = Instantiate(frostArcher, spawnPosition, Quaternion.identity);
                    frostArcherCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else
                {
                    spawnedEnemy = Instantiate(frostWarrior, spawnPosition, Quaternion.identity);
                    frostWarriorCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                break;

            case 4:
                if (rand > 0.85f && magicianCount < 3)
                {
                    spawnedEnemy = Instantiate(magician, spawnPosition, Quaternion.identity);
                    magicianCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (rand > 0.6 && trenchcoatCount < 2)
                {
                    spawnedEnemy = Instantiate(trenchcoat, spawnPosition, Quaternion.identity);
                    trenchcoatCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (rand > 0.45f)
                {
                    spawnedEnemy = Instantiate(pistolWhipper, spawnPosition, Quaternion.identity);
                    pistolWhipperCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else
                {
                    spawnedEnemy = Instantiate(goon, spawnPosition, Quaternion.identity);
                    goonCount += 1;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                break;
        }
    }

    /// <summary>
    /// Spawns a chosen type by its per-floor number: on floor 1 IDs 1 to 3 are peasant, pitchforks
    /// and blacksmith, on floors 2 to 4 IDs 1 to 4 follow the prefab order below. No caps apply
    /// here; an unknown ID or floor spawns nothing and changes no count.
    /// </summary>
    public void SpawnEnemyFromCurrentFloor(int enemyID, Vector3 spawnPosition, Transform parent = null)
    {

        GameObject spawnedEnemy;

        switch (runSettings.levelNumber)
        {
            case 1:
                if (enemyID == 1)
                {
                    spawnedEnemy = Instantiate(shovelPeasant, spawnPosition, Quaternion.identity);
                    peasantCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (enemyID == 2)
                {
                    spawnedEnemy = Instantiate(pitchforksGuy, spawnPosition, Quaternion.identity);
                    pitchforksCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (enemyID == 3)
                {
                    spawnedEnemy = Instantiate(blackSmith, spawnPosition, Quaternion.identity);
                    blacksmithCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                break;

            case 2:
                if (enemyID == 1)
                {
                    spawnedEnemy = Instantiate(crusader, spawnPosition, Quaternion.identity);
                    crusaderCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (enemyID == 2)
                {
                    spawnedEnemy = Instantiate(holyArcher, spawnPosition, Quaternion.identity);
                    holyArcherCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (enemyID == 3)
                {
                    spawnedEnemy = Instantiate(paladin, spawnPosition, Quaternion.identity);
                    paladinCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (enemyID == 4)
                {
                    spawnedEnemy = Instantiate(basicCleric, spawnPosition, Quaternion.identity);
                    clericCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                break;

            case 3:
                if (enemyID == 1)
                {
                    spawnedEnemy = Instantiate(frostWarrior, spawnPosition, Quaternion.identity);
                    frostWarriorCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (enemyID == 2)
                {
                    spawnedEnemy = Instantiate(frostArcher, spawnPosition, Quaternion.identity);
                    frostArcherCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (enemyID == 3)
                {
                    spawnedEnemy = Instantiate(frostPaladin, spawnPosition, Quaternion.identity);
                    frostPaladinCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (enemyID == 4)
                {
                    spawnedEnemy = Instantiate(frostMage, spawnPosition, Quaternion.identity);
                    frostMageCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                break;

            case 4:
                if (enemyID == 1)
                {
                    spawnedEnemy = Instantiate(goon, spawnPosition, Quaternion.identity);
                    goonCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (enemyID == 2)
                {
                    spawnedEnemy = Instantiate(pistolWhipper, spawnPosition, Quaternion.identity);
                    pistolWhipperCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (enemyID == 3)
                {
                    spawnedEnemy = Instantiate(trenchcoat, spawnPosition, Quaternion.identity);
                    trenchcoatCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                else if (enemyID == 4)
                {
                    spawnedEnemy = Instantiate(magician, spawnPosition, Quaternion.identity);
                    magicianCount++;
                    if (parent != null)
                    { spawnedEnemy.transform.SetParent(parent.transform); }
                }
                break;
        }
    }

    #endregion
    #region Pathfinding stuff
    // get random pathfinding node for the big graph (level walls)
    public Vector3 GetRandomWalkableBIG()
    {
        // Rescans all graphs synchronously, then picks random cells on graph index 1 (cast to
        // GridGraph) until one is walkable; grid nodes are stored row by row, so cell (x, z) is
        // node z * width + x, e.g. x 3, z 2 on a width-10 grid is node 23. If no drawn cell is
        // walkable the loop keeps drawing.
        NavGraph[] allGraphs;
        allGraphs = AstarPath.active.data.graphs;
        AstarPath.active.Scan();

        GridGraph GraphBIG = (GridGraph)allGraphs[1];

        int xCoord = Random.Range(0, GraphBIG.width - 1);
        int zCoord = Random.Range(0, GraphBIG.depth - 1);
        GridNode thisNode = (GridNode)GraphBIG.nodes[zCoord * GraphBIG.width + xCoord];

        while (thisNode.Walkable == false)
        {
            xCoord = Random.Range(0, GraphBIG.width - 1);
            zCoord = Random.Range(0, GraphBIG.depth - 1);
            thisNode = (GridNode)GraphBIG.nodes[zCoord * GraphBIG.width + xCoord];
        }
        return (Vector3)thisNode.position;
    }

    // get random pathfinding node for the small graph (generic room)
    public Vector3 GetRandomWalkableSMALL()
    {
        // Uses data.gridGraph, the first grid graph in the A* data, rather than a fixed index; the
        // sampling otherwise matches GetRandomWalkableBIG.
        GridGraph generic = AstarPath.active.data.gridGraph;
        AstarPath.active.Scan();

        int xCoord = Random.Range(0, AstarPath.active.data.gridGraph.width - 1);
        int zCoord = Random.Range(0, AstarPath.active.data.gridGraph.depth - 1);
        GridNode thisNode = (GridNode)generic.nodes[zCoord * generic.width + xCoord];

        while (thisNode.Walkable == false)
        {
            xCoord = Random.Range(0, AstarPath.active.data.gridGraph.width - 1);
            zCoord = Random.Range(0, AstarPath.active.data.gridGraph.depth - 1);
            thisNode = (GridNode)generic.nodes[zCoord * generic.width + xCoord];
        }
        return (Vector3)thisNode.position;
    }

    // get the closest walkable node vector
    public Vector3 GetClosestSMALL(Vector3 position)
    {
        // No rescan: the nearest node comes from the graphs as last scanned.
        return (Vector3)AstarPath.active.GetNearest(position).node.position;
    }

    /// <summary>
    /// The scanning variant sees props destroyed since the last scan; IsItWalkableNoScan can lag by
    /// up to the one-second delay that PropDestroyed puts before its rescan.
    /// </summary>
    public bool IsItWalkable(Vector3 position)
    {
        AstarPath.active.Scan();
        return AstarPath.active.GetNearest(position).node.Walkable;
    }

    public bool IsItWalkableNoScan(Vector3 position)
    {
        return AstarPath.active.GetNearest(position).node.Walkable; ;
    }

    // get random pathfinding node for the 3x3 graph (obstacles)
    public Vector3 GetRandom1x1Trap()
    {
        // Same rejection sampling as GetRandomWalkableBIG, on graph index 2.
        NavGraph[] allGraphs;
        allGraphs = AstarPath.active.data.graphs;
        AstarPath.active.Scan();

        GridGraph GraphTRAP = (GridGraph)allGraphs[2];

        int xCoord = Random.Range(0, GraphTRAP.width - 1);
        int zCoord = Random.Range(0, GraphTRAP.depth - 1);
        GridNode thisNode = (GridNode)GraphTRAP.nodes[zCoord * GraphTRAP.width + xCoord];

        while (thisNode.Walkable == false)
        {
            xCoord = Random.Range(0, GraphTRAP.width - 1);
            zCoord = Random.Range(0, GraphTRAP.depth - 1);
            thisNode = (GridNode)GraphTRAP.nodes[zCoord * GraphTRAP.width + xCoord];
        }
        return (Vector3)thisNode.position;
    }
    #endregion
    #region Special effects

    /// <summary>
    /// Stops scaled time for freezeTime real seconds; calls made during a freeze are dropped rather
    /// than queued or extended.
    /// </summary>
    public void Freeze(float freezeTime)
    {
        if(!isFrozen)
        {
            StartCoroutine(FreezeInum(freezeTime));
        }
    }

    /// <summary>
    /// WaitForSecondsRealtime is needed because scaled waits do not advance at timeScale 0. The
    /// scale saved at the start is restored at the end, overwriting any change TimeScaleControl
    /// made meanwhile.
    /// </summary>
    IEnumerator FreezeInum(float freezeTime)
    {
        isFrozen = true;
        float original = Time.timeScale;

        Time.timeScale = 0f;

        yield return new WaitForSecondsRealtime(freezeTime);

        Time.timeScale = original;

        isFrozen = false;
    }

    /// <summary>
    /// Base chance is 10% per call; relic 154 raises it by its value as a percent of that base, so
    /// 50 gives 0.1 + 0.05 = 0.15. The drop is parented under collectableCloset.
    /// </summary>
    public void SpawnPowerUps(Vector3 position)
    {
        float spawnChance = 0.1f;

        if (runSettings.currentRelics.Contains(154))
        {
            spawnChance += spawnChance * instance.GetRelicValue(154) * 0.01f;
        }

        float rand = Random.Range(0f, 1f);

        if (rand < spawnChance)
        {
            Instantiate(energyDrop, position, Quaternion.identity, collectableCloset.transform);
        }
    }

    /// <summary>
    /// With relic 23 owned, every Nth destroyed prop gives one energy, N being the relic value: at
    /// 5 the fifth prop pays and the count restarts. The graph rescan waits a second so a burst of
    /// destroyed props shares one Scan.
    /// </summary>
    public void PropDestroyed()
    {
        if (runSettings.currentRelics.Contains(23))
        {
            numOfDestroyedProps++;
            if (numOfDestroyedProps >= instance.GetRelicValue(23))
            {
                playerAttack.ChangeEnergyAmount(1);
                numOfDestroyedProps = 0;
                procketRelics.RelicProcked(23, 2f);
            }
        }

        if(!isScanning)
        {
            StartCoroutine(ScanDelay(1f));
        }
    }

    private IEnumerator ScanDelay(float delay)
    {
        isScanning = true;
        yield return new WaitForSeconds(delay);
        AstarPath.active.Scan();
        isScanning = false;
    }

    // lerpsan time slow
    public void TimeScaleControl(float targetTimeScale)
    {
        // Stopping the earlier coroutine keeps two lerps from pulling Time.timeScale toward
        // different targets.
        if (timeScaleCoroutine != null)
        {
            StopCoroutine(timeScaleCoroutine);
        }

        timeScaleCoroutine = StartCoroutine(TimeScaleCoroutine(targetTimeScale));
    }

    /// <summary>
    /// Each frame closes 10% of the gap: from 1 toward 0.5 the scale goes 0.95, 0.905 and so on. It
    /// snaps to the target once the gap is under twice Time.deltaTime, and only then copies the
    /// scale to the pitch of this object's AudioSource. Pausing ends the coroutine with the scale
    /// part-way.
    /// </summary>
    private IEnumerator TimeScaleCoroutine(float targetTimeScale)
    {
        // Loop until current time scale is within the desired threshold
        while (targetTimeScale != Time.timeScale)
        {
            if (gameIsPaused == true)
            {
                yield break;
            }
            
            Time.timeScale = Mathf.Lerp(Time.timeScale, targetTimeScale, 0.1f);

            if (Mathf.Abs(Time.timeScale - targetTimeScale) < Time.deltaTime * 2f)
            {
                Time.timeScale = targetTimeScale;
                GetComponent<AudioSource>().pitch = Time.timeScale;
            }

            // wait for a frame
            yield return new WaitForEndOfFrame();
        }
    }
    #endregion

    #region Relic things
    /// <summary>
    /// Two passes over saveLoad.unlockedRelics: the first counts entries above zero to size the
    /// result, the second fills it in ascending ID order. For {0, 2, 0, 1} it returns {1, 3}.
    /// </summary>
    public int[] GetUnlockedRelicIDs()
    {
        int totel = 0;

        for (int i = 0; i < saveLoad.unlockedRelics.Length; i++)
        {
            if (saveLoad.unlockedRelics[i] > 0)
            {
                totel += 1;
            }
        }

        int[] unlockedIDs = new int[totel];

        int nextIndex = 0;
        for (int i = 0; i < saveLoad.unlockedRelics.Length; i++)
        {
            if (saveLoad.unlockedRelics[i] > 0)
            {
                unlockedIDs[nextIndex] = i;
                nextIndex++;
            }
        }

        return unlockedIDs;
    }

    /// <summary>
    /// Returns the split table entry with name, description and, when a localization exists,
    /// flavour at indexes 0, 1 and 3 replaced by text keyed on the ID padded to three digits, e.g.
    /// relic 7 uses RelicNames.ID007. Unless the normal value is -100, [[num]] becomes
    /// GetRelicValue in a highlight colour, a second colour when cursed, and a cursed relic gets a
    /// Cursed prefix plus a cursed note unless relic 251 is owned. The entry needs at least four
    /// lines when a flavour is set.
    /// </summary>
    public string[] GetRelicTexts(int relicID)
    {
        
        string[] uiInfoStrings = relicNamesAndDescriptions[relicID].Split('\n');
        uiInfoStrings[0] = LocalizationManager.Localize("RelicNames.ID" + relicID.ToString("000"));
        uiInfoStrings[1] = LocalizationManager.Localize("RelicDescriptions.ID" + relicID.ToString("000"));
        if(LocalizationManager.Localize("RelicFlavours.ID" + relicID.ToString("000")) != null)
        {
            uiInfoStrings[3] = LocalizationManager.Localize("RelicFlavours.ID" + relicID.ToString("000"));
        }

        if (relicNormalValues[relicID] != -100)
        {
            string relicColor = "#e7b940";
            if(instance.runSettings.isRelicCursed[relicID] == true)
            {
                relicColor = "#d77bba";
            }
            string newInfo = uiInfoStrings[1].Replace("[[num]]", "<color=" + relicColor + ">" + GetRelicValue(relicID).ToString() + "</color>");

            uiInfoStrings[1] = newInfo;

            if(instance.runSettings.isRelicCursed[relicID] == true)
            {
                string newInfoName = "<color=#d77bba>"+ LocalizationManager.Localize("Additional.Cursed") + "</color> " + uiInfoStrings[0];
                uiInfoStrings[0] = newInfoName;

                if (!instance.runSettings.currentRelics.Contains(251))
                {
                    uiInfoStrings[1] += "<color=#d77bba>" + LocalizationManager.Localize("Additional.CursedDescription") + "</color>";
                }
            }
        }

        return uiInfoStrings;
    }

    /// <summary>
    /// Picks the cursed or normal table value by runSettings.isRelicCursed alone; ownership is not
    /// checked, so it returns a value for relics the player lacks. isRelicCursed must already be
    /// sized, which SetNewRunSettings does.
    /// </summary>
    public float GetRelicValue(int relicID)
    {
        if (instance.runSettings.isRelicCursed[relicID])
        {
            return relicCursedValues[relicID];
        }
        else
        {
            return relicNormalValues[relicID];
        }
    }

    public Sprite GetRelicSprite(int relicID)
    {
        if (instance.runSettings.isRelicCursed[relicID])
        {
            return cursedRelicSprites[relicID];
        }
        else
        {
            return relicSprites[relicID];
        }
    }

    /// <summary>
    /// While runSettings exists it returns runSettings.currentRoom, reset to 0 in runSettings when
    /// outside dungeonLevels; with 3 rooms, a currentRoom of 5 becomes 0. With no dungeon it first
    /// installs three placeholder rooms, and all three entries are the same array object, so a
    /// change to one shows in all.
    /// </summary>
    public int GetCurrentRoomId()
    {
        int thisRoomId = 0;

        // this should not typically happen, neaded for testing react rooms

        if (runSettings.dungeonLevels == null || runSettings.dungeonLevels.Count < 1)
        {
            runSettings.dungeonLevels = new List<int[]>();

            int[] debugSet = new int[7] { 1, 1, 1, 1, 1, 1, 0 };
            runSettings.dungeonLevels.Add(debugSet);
            runSettings.dungeonLevels.Add(debugSet);
            runSettings.dungeonLevels.Add(debugSet);
        }

        if (runSettings)
        {
            thisRoomId = runSettings.currentRoom;
        }
        else
        {
            for (int i = 0; i < runSettings.dungeonLevels.Count; i++)
            {
                if (runSettings.dungeonLevels[i][6] == 1)
                {
                    thisRoomId = i;
                }
            }
        }

        if(thisRoomId < 0 || thisRoomId >= runSettings.dungeonLevels.Count)
        {
            thisRoomId = 0;
            runSettings.currentRoom = 0;
        }
        
        return thisRoomId;
    }

    /// <summary>
    /// With no dungeon it returns a new placeholder array without storing it; otherwise it returns
    /// the stored array for the current room, so writes to the result change
    /// runSettings.dungeonLevels.
    /// </summary>
    public int[] GetCurrentRoomArray()
    {
        if (runSettings.dungeonLevels == null || runSettings.dungeonLevels.Count < 1)
        {
            int[] debugSet = new int[7] { 1, 1, 1, 1, 1, 1, 0 };
            return debugSet;
        }

        return runSettings.dungeonLevels[GetCurrentRoomId()];
    }

    /// <summary>
    /// Element 0 of a room array is its set ID; 2 is returned when there is no dungeon.
    /// </summary>
    public int GetCurrentSetId()
    {
        if (runSettings.dungeonLevels == null || runSettings.dungeonLevels.Count < 1)
        {
            return 2;
        }

        return runSettings.dungeonLevels[GetCurrentRoomId()][0];
    }

    /// <summary>
    /// Current set ID divided by the last room's set ID: current 2 with a final set of 4 gives 0.5,
    /// the same value returned when there is no dungeon.
    /// </summary>
    public float GetDungeonProgression()
    {
        if (runSettings.dungeonLevels == null || runSettings.dungeonLevels.Count < 1)
        {
            return 0.5f;
        }

        return (float)GetCurrentSetId() / (float)runSettings.dungeonLevels[runSettings.dungeonLevels.Count - 1][0];
    }

    public bool CheckOutfitId(int outfitId)
    {
        bool isSelected = false;
        if (outfitId == runSettings.selectedOutfitNum)
        {
            isSelected = true;
        }
        return isSelected;
    }

    /// <summary>
    /// A coroutine the caller must start; the flag lasts GetRelicValue(32) seconds of scaled time,
    /// and when runs overlap the first to finish clears it.
    /// </summary>
    public IEnumerator DoubleDamage()
    {
        redPaintDamage = true;
        yield return new WaitForSeconds(instance.GetRelicValue(32));
        redPaintDamage = false;
    }

    /// <summary>
    /// equipedGems slots 0 and 1 hold gems and slot position + 2 holds the upgrade for each, so
    /// with {4, 7, 9, 12} a check of gem 7 with upgrade 12 is true. If the gem sits in both slots,
    /// slot 1 is the one checked.
    /// </summary>
    public bool CheckGemGemUpgrade(int gemId, int upgradeGemId)
    {
        bool hasIt = false;
        int position = -1;
        for (int i = 0; i < 2; i++)
        {
            if(runSettings.equipedGems[i] == gemId)
            {
                position = i;
            }
        }

        if (position != -1)
        {
            if (runSettings.equipedGems[position + 2] == upgradeGemId)
            {
                hasIt = true;
            }
        }

        return hasIt;
    }

    /// <summary>
    /// Applies a relic's pickup effect; the caller adds the ID to currentRelics first, as
    /// SetNewRunSettings and the curse branch below do, because SetPlayerMaxHP reads that list.
    /// Without a PlayerHealth in the scene, effects write runSettings directly. Afterwards the
    /// energy and health UI refresh, max HP is recomputed, and a cursed relic raises currentCurse
    /// and, unless relic 251 is owned, adds a random penalty relic through a recursive call. Every
    /// pickup, penalties included, adds to stat 60.
    /// </summary>
    public void OnPickUpRelics(int relicId)
    {
        SetPlayerMaxHP();

        switch(relicId)
        {
            case 0:
                if(playerHealth)
                {
                    playerHealth.HealthChange(Mathf.RoundToInt(instance.GetRelicValue(0)), 0, 0);
                }
                else
                {
                    // Outside a level the holder gains 1 whatever relic 0's value is.
                    runSettings.playerHealthHolder++;
                }

                break;

            case 5:
                runSettings.freeUpgrades += 1;
                break;

            case 11:
                // Relic 11's loss of 2 is already in SetPlayerMaxHP; outside a level the health
                // holder drops by 2 to match.
                if (playerHealth)
                {
                    playerHealth.HealthChange(0, 0, 0);
                }
                else
                {
                    runSettings.playerHealthHolder -= 2;
                }
                break;

            case 15:
                // Runs after SetPlayerMaxHP, so the refill uses the max that already counts this
                // relic.
                runSettings.playerHealthHolder = runSettings.playerMaxHP;
                break;

            case 10:
                runSettings.extraLives += Mathf.RoundToInt(instance.GetRelicValue(10));
                break;

            case 14:
                currency.AddCurrency(Mathf.RoundToInt(instance.GetRelicValue(14)), 1);
                break;

            case 41:
                runSettings.freeUpgrades += 1;
                break;

            case 47:
                runSettings.freeUpgrades += Mathf.RoundToInt(instance.GetRelicValue(47));
                break;

            case 85:
                currency.AddCurrency(Mathf.RoundToInt(instance.GetRelicValue(85)), 1);
                break;

            // Moves health into soul HP: in a level the amount is holder × relic value, outside it
            // holder × 2 and the holder is then set to 0; SetPlayerMaxHP already gives 0 max HP
            // with relic 86.
            case 86:
                if (playerHealth)
                {
                    playerHealth.HealthChange(0, runSettings.playerHealthHolder * Mathf.RoundToInt(instance.GetRelicValue(86)), 0);
                }
                else
                {
                    runSettings.playerSoulHP += runSettings.playerHealthHolder * 2;
                }

                if (playerHealth)
                {
                    playerHealth.HealthChange(0, 0, 0);
                }
                else
                {
                    runSettings.playerHealthHolder = 0;
                }
                break;

            case 96:
                Pooler.instance.ResetCrystalProjectiles();
                break;

            case 98:
                Pooler.instance.ResetCrystalProjectiles();
                break;

            // Pays its value in coins and leaves 1 health; SetPlayerMaxHP gives max HP 1 with
            // relic 120 for outfits other than 2.
            case 120:
                currency.AddCurrency(Mathf.RoundToInt(instance.GetRelicValue(120)), 1);

                if (playerHealth)
                {
                    playerHealth.HealthChange(0, 0, 0);
                }
                else
                {
                    runSettings.playerHealthHolder = 1;
                }
                break;

            case 123:
                // Run energy starts at 20 + extraMaxEnergy in SetNewRunSettings, and the floor of
                // -19 keeps that sum at least 1: with extra 0 and value 25, -25 is raised to -19.
                runSettings.extraMaxEnergy -= Mathf.RoundToInt(instance.GetRelicValue(123));
                if (runSettings.extraMaxEnergy <= -20) { runSettings.extraMaxEnergy = -19; }
                break;

            // In a level the relic value goes to soul HP; outside one a fixed 3 is added instead.
            case 126:
                if(playerHealth)
                {
                    playerHealth.HealthChange(0,Mathf.RoundToInt(instance.GetRelicValue(126)),0);
                }
                else
                {
                    runSettings.playerSoulHP += 3;
                }
                break;

            case 161:
                // An empty dungeon makes GetCurrentRoomId install placeholder rooms the next time
                // it runs; 161 is also on the boss and relic-hunt exclusion lists.
                instance.runSettings.dungeonLevels = new List<int[]>();
                break;

            case 162:
                runSettings.extraLives++;
                runSettings.hasPhoenixEgg = true;
                break;

            case 181:
                // Converts all coins into soul HP at one point per value coins, rounded: 50 coins
                // with value 10 give 5, and then the full coin count is taken away. This case
                // calls playerHealth directly, so it needs a PlayerHealth in the scene.
                int tempHealth = Mathf.RoundToInt(runSettings.coins / instance.GetRelicValue(181));
                playerHealth.HealthChange(0, tempHealth, 0);
                currency.AddCurrency(-runSettings.coins,1);
                break;

            case 203:
                if (playerHealth)
                {
                    playerHealth.HealthChange(0, Mathf.RoundToInt(instance.GetRelicValue(203)), 0);
                }
                else
                {
                    runSettings.playerSoulHP += 3;
                }

                break;

            case 215:
                runSettings.extraMaxEnergy -= Mathf.RoundToInt(instance.GetRelicValue(215));
                if (runSettings.extraMaxEnergy <= -20) { runSettings.extraMaxEnergy = -19; }
                break;
        }

        if(playerAttack)
        {
            playerAttack.EnergySliderUiStart();
            playerAttack.ChangeEnergyAmount(0);
        }

        if(playerHealth)
        {
            playerHealth.HealthChange(0, 0, 0);
        }

        SetPlayerMaxHP();

        // isRelicCursed is read for the relic just applied, so a penalty relic that is itself
        // flagged cursed draws another penalty through the recursion.
        if (runSettings.isRelicCursed[relicId] == true)
        {         
            runSettings.currentCurse++;

            if (runSettings.currentRelics.Contains(251))
            {
                procketRelics.RelicProcked(251, 2f);
            }
            else
            {
                // The penalty comes from runAvailableNegativeRelics and is removed after being
                // applied, so later draws in this run skip it.
                int newId = runSettings.runAvailableNegativeRelics[Random.Range(0, runSettings.runAvailableNegativeRelics.Count)];
                runSettings.currentRelics.Add(newId);
                instance.OnPickUpRelics(newId);
                runSettings.runAvailableNegativeRelics.Remove(newId);

                StartCoroutine(NegativeRelicEffectIenum(newId));

                statCounter.StatChange(79, 1);
            }
        }

        statCounter.StatChange(60, 1);

        // Lifetime thresholds and gem completion IDs are checked on every pickup, and currentCurse
        // counts curses gained this run.
        if(isSteamBuild == true)
        {
            if (saveLoad.allStatsCounter[60] >= 100)
            {
                steamIntegration.UnlockAchievement("ACH_Collect100relics");
            }

            if (saveLoad.allStatsCounter[60] >= 250)
            {
                steamIntegration.UnlockAchievement("ACH_Collect250relics");
            }

            if (saveLoad.allStatsCounter[60] >= 1474)
            {
                steamIntegration.UnlockAchievement("ACH_Collect1474relics");
            }

            if (saveLoad.allStatsCounter[79] >= 100)
            {
                steamIntegration.UnlockAchievement("ACH_Collect100cursedRelics");
            }

            switch (relicId)
            {
                case 92:
                    steamIntegration.UnlockAchievement("ACH_AllUpgradesGem1");
                    break;

                case 98:
                    steamIntegration.UnlockAchievement("ACH_AllUpgradesGem2");
                    break;

                case 135:
                    steamIntegration.UnlockAchievement("ACH_AllUpgradesGem3");
                    break;

                case 141:
                    steamIntegration.UnlockAchievement("ACH_AllUpgradesGem4");
                    break;

                case 238:
                    steamIntegration.UnlockAchievement("ACH_CollectEmptyBag");
                    break;
            }

            if (runSettings.currentCurse >= 10)
            {
                steamIntegration.UnlockAchievement("ACH_10cursedRelicsSameTime");
            }
        }
    }

    /// <summary>
    /// Waits half a second, spawns the effect above the player or, with no playerAttack in the
    /// scene, at the camera, shows the penalty relic's sprite and localized name and description in
    /// the shared info cloud, then after another half second sets moveOnce. A second penalty within
    /// that time retargets the same cloud.
    /// </summary>
    IEnumerator NegativeRelicEffectIenum(int relicID)
    {
        yield return new WaitForSeconds(0.5f);

        GameObject thisInfoSource = Instantiate(negativeRelicEffect, playerAttack? playerAttack.transform.position + Vector3.up : Camera.main.transform.position, Quaternion.identity);

        SpriteRenderer sR = thisInfoSource.GetComponentInChildren<SpriteRenderer>();
        sR.sprite = instance.runSettings.isRelicCursed[relicID] ? cursedRelicSprites[relicID] : relicSprites[relicID];

        generalInfoTextCloud.target = thisInfoSource;
        generalInfoTextCloud.gameObject.SetActive(true);

        string[] uiInfoStrings = instance.GetRelicTexts(relicID);
        generalInfoTextCloud.text.text = "<color=#d77bba>" + uiInfoStrings[0] + "</color>\n" + uiInfoStrings[1];

        yield return new WaitForSeconds(0.5f);

        generalInfoTextCloud.moveOnce = true;
    }
    #endregion

    #region Player Quest stuff
    /// <summary>
    /// Rebuilds quest progress from save stats. For all 20 rows, columns 0 to 5 copy that outfit's
    /// kill total capped at each goal, so outfit 0 with 700 kills reads 100, 250, 500, 700, 700,
    /// 700. Columns 6 to 13 of outfits 0 to 2 copy allStatsCounter entries, three columns sharing
    /// each stat, and a final pass caps every cell at its goal, so goal-1 columns read 0 or 1 for
    /// non-negative stats. outfitKills needs at least 20 entries.
    /// </summary>
    public void UpdateQuestNumbers()
    {
        for (int q = 0; q < 20; q++)
        {
            for (int i = 0; i < 6; i++)
            {
                saveLoad.outfitQuests[q, i] = saveLoad.outfitKills[q];

                if (saveLoad.outfitQuests[q, i] > outfitQuestGoals[q, i])
                {
                    saveLoad.outfitQuests[q, i] = outfitQuestGoals[q, i];
                }
            }
        }

        // forest tress
        saveLoad.outfitQuests[0, 6] = saveLoad.allStatsCounter[37];
        saveLoad.outfitQuests[1, 6] = saveLoad.allStatsCounter[38];
        saveLoad.outfitQuests[2, 6] = saveLoad.allStatsCounter[39];

        // play time
        saveLoad.outfitQuests[0, 7] = saveLoad.allStatsCounter[40];
        saveLoad.outfitQuests[1, 7] = saveLoad.allStatsCounter[41];
        saveLoad.outfitQuests[2, 7] = saveLoad.allStatsCounter[42];

        // level agnostic quests
        saveLoad.outfitQuests[0, 8] = saveLoad.allStatsCounter[43];
        saveLoad.outfitQuests[0, 9] = saveLoad.allStatsCounter[43];
        saveLoad.outfitQuests[0, 10] = saveLoad.allStatsCounter[43];
        saveLoad.outfitQuests[0, 11] = saveLoad.allStatsCounter[44];
        saveLoad.outfitQuests[0, 12] = saveLoad.allStatsCounter[44];
        saveLoad.outfitQuests[0, 13] = saveLoad.allStatsCounter[44];


        saveLoad.outfitQuests[1, 8] = saveLoad.allStatsCounter[45];
        saveLoad.outfitQuests[1, 9] = saveLoad.allStatsCounter[45];
        saveLoad.outfitQuests[1, 10] = saveLoad.allStatsCounter[45];
        saveLoad.outfitQuests[1, 11] = saveLoad.allStatsCounter[46];
        saveLoad.outfitQuests[1, 12] = saveLoad.allStatsCounter[46];
        saveLoad.outfitQuests[1, 13] = saveLoad.allStatsCounter[46];


        saveLoad.outfitQuests[2, 8] = saveLoad.allStatsCounter[47];
        saveLoad.outfitQuests[2, 9] = saveLoad.allStatsCounter[47];
        saveLoad.outfitQuests[2, 10] = saveLoad.allStatsCounter[47];
        saveLoad.outfitQuests[2, 11] = saveLoad.allStatsCounter[48];
        saveLoad.outfitQuests[2, 12] = saveLoad.allStatsCounter[48];
        saveLoad.outfitQuests[2, 13] = saveLoad.allStatsCounter[48];

        // Sizes come from the save array while goals come from outfitQuestGoals, so outfitQuests
        // must have 20 rows and no more than 30 columns.
        int height = saveLoad.outfitQuests.GetLength(0);
        int width = saveLoad.outfitQuests.GetLength(1);

        for (int z = 0; z < height; z++)
        {
            for (int q = 0; q < width; q++)
            {
                if (saveLoad.outfitQuests[z, q] > outfitQuestGoals[z,q])
                {
                    saveLoad.outfitQuests[z, q] = outfitQuestGoals[z, q];
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Same result as List.Contains: true at the first match, false for an empty list.
    /// </summary>
    public bool CheckDamageID(List<int> damageIdList, int wantedDamageID)
    {
        bool found = false;

        for (int i = 0; i < damageIdList.Count; i++)
        {
            if (damageIdList[i] == wantedDamageID)
            {
                found = true;
                break;
            }
        }

        return found;
    }

    /// <summary>
    /// Scratch pools rebuilt on every GetRandomAvailableRelicID call; being public fields, they
    /// still hold the last draw's pools afterwards.
    /// </summary>
    public List<int> availableRelicsNow = new List<int>();
    public List<int> commonRelics = new List<int>();
    public List<int> uncommonRelics = new List<int>();
    public List<int> rareRelics = new List<int>();
    public List<int> epicRelics = new List<int>();
    public int[] twitchRelicVotes = new int[3];

    /// <summary>
    /// Picks a random relic the player can get now. The pool is every unlocked relic not owned, not
    /// disabled for this outfit or this run, not outfit-specific for any outfit and not negative,
    /// bucketed by the exact rarity text. Rarity 0 to 3 force common, uncommon, rare or epic; other
    /// values use a random roll with base odds of about 3% epic, 7% rare, 15% uncommon and 75%
    /// common. An empty bucket falls back to common, then uncommon, rare and epic, and 238 comes
    /// back when all are empty.
    /// </summary>
    public int GetRandomAvailableRelicID(int rarity)
    {
        availableRelicsNow = new List<int>();
        commonRelics = new List<int>();
        uncommonRelics = new List<int>();
        rareRelics = new List<int>();
        epicRelics = new List<int>();

        int[] exclusives = instance.GetUnlockedRelicIDs();

        for (int i = 0; i < exclusives.Length; i++)
        {
            if (!instance.runSettings.currentRelics.Contains(exclusives[i]) &&
            !instance.runSettings.outfitDissabledRelics[instance.runSettings.selectedOutfitNum].Contains(exclusives[i]) &&
            !instance.runSettings.runDissabledRelics.Contains(exclusives[i]) &&
            !instance.runSettings.outfitSpecificRelics[0].Contains(exclusives[i]) &&
            !instance.runSettings.outfitSpecificRelics[1].Contains(exclusives[i]) &&
            !instance.runSettings.outfitSpecificRelics[2].Contains(exclusives[i]) &&
            !instance.allNegativeRelics.Contains(exclusives[i]))
            {
                availableRelicsNow.Add(exclusives[i]);
            }
        }

        for (int i = 0; i < availableRelicsNow.Count; i++)
        {
            string[] textsTexts = relicNamesAndDescriptions[availableRelicsNow[i]].Split('\n');
            // Entries whose index-2 text matches none of the four strings join no bucket and are
            // never returned.
            switch (textsTexts[2])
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

        
        float rand = 0;
        rand = Random.Range(0, 1f);

        if (rarity == 0)
        {
            rand = 1;
        }
        else if (rarity == 1)
        {
            rand = 0.25f;
        }
        else if (rarity == 2)
        {
            rand = 0.1f;
        }
        else if (rarity == 3)
        {
            rand = 0;
        }
        else  
        {
            rand += (rarity - 100) / 100;
        }

        // The chained <= tests turn the roll into tiers: 0.02 gives epic, 0.07 rare, 0.2 uncommon
        // and 0.5 common, each only when its bucket has relics.
        if (rand <= 0.03f && epicRelics.Count > 0)
        {
            return epicRelics[Random.Range(0, epicRelics.Count)];
        }
        else if (rand <= 0.1f && rareRelics.Count > 0)
        {
            return rareRelics[Random.Range(0, rareRelics.Count)];
        }
        else if (rand <= 0.25f && uncommonRelics.Count > 0)
        {
            return uncommonRelics[Random.Range(0, uncommonRelics.Count)];
        }
        else if (commonRelics.Count > 0)
        {
            return commonRelics[Random.Range(0, commonRelics.Count)];
        }
        else if (uncommonRelics.Count > 0)
        {
            return uncommonRelics[Random.Range(0, uncommonRelics.Count)];
        }
        else if (rareRelics.Count > 0)
        {
            return rareRelics[Random.Range(0, rareRelics.Count)];
        }
        else if (epicRelics.Count > 0)
        {
            return epicRelics[Random.Range(0, epicRelics.Count)];
        }

        return 238;
    }

    #region Adding new relics

    [Header("Outfit level descriptions")]
    [Space(10)]
    [TextArea(5, 10)]
    public string[] outfitLevelDescriptions = new string[20];
    #endregion

    public int nextRelicCheat = -1;
}
