// J29-J36 rooms: the room-start panel, the stairs and what the run's floor map sends them to, the treasure room, and the
// room modes (kill count, timer, crystals, idols, king of the hill, pressure plates) from their start to Stairs.RoomCleared.
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests the room flow from the start panel to the stairs and the next scene, run through the
/// game's own components in built-up scenes. Manager makes a one-floor run of three rooms and the
/// prefabs rooms spawn; Scene adds A*, the player, the HUD, the pooler and the pause menu. Each
/// room mode is made with Mode and started through a start panel's startEvent, the way the scene
/// wires it. The player acts only through input actions, standing on spots and short-lived
/// PlayerDamage hitboxes, and enemies die through their own Hit. Stairs.RoomCleared, and walking
/// onto open stairs, decide where the run goes next.
/// </summary>
public class RoomTests : EngineTest
{
    // ---- what a room scene holds ----

    /// <summary>The GameManager with the prefabs the rooms spawn, and a one-floor run of three rooms (set id 1..3).</summary>
    static GameManager Manager(int currentRoom = 0, int roomType5 = 0, int hard = 0)
    {
        // The setup callback runs inside NewGameManager, so the spawn prefabs and health drops
        // exist before the manager is used.
        var gm = NewGameManager(g =>
        {
            // All three floor-one ids use the same ShovelEnemy build, told apart only by
            // enemyTypeID.
            g.shovelPeasant = EnemyPrefab("ShovelPeasant", 1);
            g.pitchforksGuy = EnemyPrefab("PitchforksGuy", 2);
            g.blackSmith = EnemyPrefab("BlackSmith", 3);
            g.energyDrop = Engine.NewPrefab("EnergyDrop");
            g.targetIndicator = Engine.NewPrefab("TargetIndicator");
            g.targetIndicator.AddComponent<Animator>();
            g.treasureGoblin = Engine.NewPrefab("TreasureGoblin");
            g.powerUpManager.normalHealthDrop = Engine.NewPrefab("HealthDrop1");
            g.powerUpManager.normal2xHealthDrop = Engine.NewPrefab("HealthDrop2");
            g.powerUpManager.soulHealthDrop = Engine.NewPrefab("SoulHealthDrop1");
            g.powerUpManager.soul2xHealthDrop = Engine.NewPrefab("SoulHealthDrop2");
            g.powerUpManager.temporaryHealthDrop = Engine.NewPrefab("TemporaryHealthDrop1");
            g.powerUpManager.temporary2xHealthDrop = Engine.NewPrefab("TemporaryHealthDrop2");
        });
        gm.runSettings.levelNumber = 1;
        gm.runSettings.playerHealthHolder = 3;
        gm.runSettings.playerMaxHP = 3;
        // One row per room in the floor map. Column 3 holds the set id 1 to 3, columns 4 and 5
        // take the hard and roomType5 arguments, and column 6 is asserted to read 1 once that room
        // is cleared.
        gm.runSettings.dungeonLevels = new List<int[]>
        {
            new[] { 1, 0, 0, 1, hard, roomType5, 0 },
            new[] { 2, 0, 0, 2, hard, roomType5, 0 },
            new[] { 4, 0, 0, 3, hard, roomType5, 0 },
        };
        // Index into dungeonLevels of the room being played; the stairs test starts at 0 or 2.
        gm.runSettings.currentRoom = currentRoom;
        return gm;
    }

    /// <summary>A floor-1 enemy as its prefab holds it: EnemyBase's parts, an HP bar with Fill Area/Fill, a name text.</summary>
    static GameObject EnemyPrefab(string name, int typeId)
    {
        var go = Engine.NewPrefab(name);
        var e = go.AddComponent<ShovelEnemy>();
        e.enemyTypeID = typeId;
        // 10 HP, so every swing here, 100 by default, and KillAll's 1000 are lethal.
        e.maxHP = 10;
        e.scaleSize = 1;
        e.attackDistance = 1;
        // Half a second from death to the dead list.
        e.deadListDelayTime = 0.5f;
        e.aiPath = go.AddComponent<AIPath>();
        e.destinationSetter = go.AddComponent<AIDestinationSetter>();
        e.audioSource = go.AddComponent<AudioSource>();
        e.body2D = go.AddComponent<Rigidbody2D>();
        // A trigger collider, so the player's swing hitbox registers against it.
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        e.myAnim = go.AddComponent<Animator>();
        e.sprite = go.AddComponent<SpriteRenderer>();
        // Empty sound and icon arrays are given so code that reads them has arrays to work with.
        e.deathSounds = new AudioClip[0];
        e.bodyHitSounds = new AudioClip[0];
        e.statusEffectIcons = new GameObject[0];
        e.deathShadow = Child(go, "Shadow");
        var arrow = Child(go, "Arrow");
        e.attackDirectionArrow = arrow.AddComponent<SpriteRenderer>();
        var bar = Child(go, "HpBar");
        e.slider = bar.AddComponent<Slider>();
        bar.AddComponent<RectTransform>();
        Child(Child(bar, "Fill Area"), "Fill").AddComponent<Image>();
        e.twitchNameText = Child(go, "TwitchName").AddComponent<TextMeshProUGUI>();
        return go;
    }

    /// <summary>A child of a prefab (made with NewPrefab as the kit asks).</summary>
    static GameObject Child(GameObject parent, string name)
    {
        // SetParent keeps the child's world position here, unlike the enemy-test helper.
        var c = Engine.NewPrefab(name);
        c.transform.SetParent(parent.transform);
        return c;
    }

    /// <summary>The room scene: A* with three 12x12 grids, the player (attack, movement, health), the HUD parts they read,
    /// the procked-relic strip, the pooler, the pause menu's gamepad cursor and the "Controls" panel.</summary>
    static PlayerAttack Scene(GameManager gm)
    {
        var astar = new GameObject("A*");
        // Kept inactive while the three graphs are added, then woken and scanned.
        astar.SetActive(false);
        var path = astar.AddComponent<AstarPath>();
        for (int i = 0; i < 3; i++)
        {
            var g = (GridGraph)path.data.AddGraph(typeof(GridGraph));
            g.center = Vector3.zero;
            g.SetDimensions(12, 12, 1);
            // Nodes are checked against the Obstacles layer, the layer the plate, crystal and idol
            // prefabs use.
            g.collision.mask = LayerMask.GetMask("Obstacles");
        }
        astar.SetActive(true);
        path.Scan();

        Hud();
        new GameObject("Controls").AddComponent<Animator>();
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        new GameObject("ProgressBar").AddComponent<Animator>();

        var pooler = new GameObject("Pooler");
        // Inactive while its private fields are set by reflection, so the pooler wakes with the
        // blood, coin and puff prefabs already in place.
        pooler.SetActive(false);
        var pool = pooler.AddComponent<Pooler>();
        var blood = Engine.NewPrefab("Blood");
        blood.AddComponent<Rigidbody2D>(); blood.AddComponent<Animator>(); blood.AddComponent<SortingLayerControll>();
        var spatter = blood.AddComponent<BloodSpatter>();
        spatter.spriteRenderer = blood.AddComponent<SpriteRenderer>();
        typeof(Pooler).GetField("bloodSplater", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(pool, spatter);
        var coin = Engine.NewPrefab("Coin");
        coin.AddComponent<Animator>();
        var coinPart = coin.AddComponent<Coin>();
        coinPart.isPooledObject = true;
        typeof(Pooler).GetField("coin", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(pool, coinPart);
        var puff = Engine.NewPrefab("Puff");
        var puffSprites = puff.AddComponent<SpriteChanger>();
        puffSprites.isPooled = true;
        puffSprites.sprites = new[] { new Sprite(), new Sprite() };
        puffSprites.speed = 0.1f;
        // The puff turns itself off when its two sprites have played, 0.1 apart.
        puffSprites.dissableOnFinish = true;
        puffSprites.spriteRenderer = puff.AddComponent<SpriteRenderer>();
        typeof(Pooler).GetField("smallPuff", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(pool, puffSprites);
        pooler.SetActive(true);

        new GameObject("LevelBar").AddComponent<PlayerLevelManager>();

        var pause = new GameObject("PauseMenu");
        // Inactive while its cursor object is set, so the menu wakes already holding it; the first
        // test checks the cursor turns on for the panel and off after confirm.
        pause.SetActive(false);
        var menu = pause.AddComponent<PauseMenu>();
        menu.gamepadCursorControl = new GameObject("GamepadCursor");
        menu.gamepadCursorControl.SetActive(false);
        gm.pauseMenu = menu;

        var player = new GameObject("Player");
        player.tag = "Player";
        // Built inactive so its components wake together once the colliders and children are in
        // place.
        player.SetActive(false);
        var attack = player.AddComponent<PlayerAttack>();
        attack.body2D = player.AddComponent<Rigidbody2D>();
        attack.myAnim = player.AddComponent<Animator>();
        player.AddComponent<PlayerMovement>();
        player.AddComponent<PlayerHealth>();
        // The first test reads this child's scale after the room clears.
        new GameObject("CoinMagnet").transform.SetParent(player.transform);
        var ground = new GameObject("PlayerGround");
        // The ground circle is what plates and stairs see when StandOn moves the player.
        ground.tag = "PlayerGround";
        ground.transform.SetParent(player.transform);
        ground.AddComponent<CircleCollider2D>().radius = 0.2f;
        var body = new GameObject("PlayerBody");
        body.tag = "Player";
        body.transform.SetParent(player.transform);
        body.AddComponent<CircleCollider2D>().radius = 0.2f;
        // Woken only now, so every player component finds its siblings and children when it wakes.
        player.SetActive(true);
        return attack;
    }

    /// <summary>The HUD parts the player reads: the attack-wave bar and text, the hearts and the procked-relic strip.</summary>
    internal static void Hud()
    {
        new GameObject("AttackWaveSliderFill").AddComponent<RectTransform>();
        new GameObject("AttackWaveText").AddComponent<Text>();
        var hud = new GameObject("HealthUI").AddComponent<HealthUI>();
        hud.normalHeart = Engine.NewPrefab("Heart");
        hud.normalHeart.AddComponent<Animator>();
        Child(hud.normalHeart, "Inner").AddComponent<Animator>();
        var strip = new GameObject("ProckedRelics").AddComponent<ProckedRelics>();
        // Empty lists so the strip can add to them when a relic procs; several tests then look for
        // a relic id here.
        strip.currentProckedRelics = new List<int>();
        strip.currentRelicObjects = new List<GameObject>();
        strip.relicPrefab = Engine.NewPrefab("ProckedRelic");
        strip.relicPrefab.AddComponent<ProckedRelicItem>().image = Child(strip.relicPrefab, "Icon").AddComponent<Image>();
    }

    /// <summary>The exit stairs with the collectable closet prefab they spawn.</summary>
    static Stairs NewStairs()
    {
        var go = new GameObject("Stairs");
        // Inactive while its prefab field is set, then woken.
        go.SetActive(false);
        go.AddComponent<Animator>();
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var stairs = go.AddComponent<Stairs>();
        // The closet prefab the stairs put into the scene; the first test then finds
        // gm.collectableCloset set.
        stairs.collectabaleCloset = Engine.NewPrefab("CollectableCloset");
        stairs.collectabaleCloset.AddComponent<CollectableCloset>();
        go.SetActive(true);
        return stairs;
    }

    /// <summary>The room-start panel whose confirm button and startEvent the scene wires.</summary>
    static Instructions NewInstructions(int roomTypeId, UnityEngine.Events.UnityAction start)
    {
        var go = new GameObject("Instructions");
        go.SetActive(false);
        var panel = go.AddComponent<Instructions>();
        panel.myAnim = go.AddComponent<Animator>();
        panel.roomTypeId = roomTypeId;
        panel.startEvent = new UnityEngine.Events.UnityEvent();
        panel.startEvent.AddListener(start);
        var button = new GameObject("Confirm").AddComponent<Button>();
        // The confirm button runs the panel's room-start effects; the last test calls that method
        // a second time and checks the room did not start again.
        button.onClick.AddListener(panel.OnRoomStartEffects);
        // confirmButton is private, so it is set by reflection.
        typeof(Instructions).GetField("confirmButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(panel, button);
        go.SetActive(true);
        return panel;
    }


    /// <summary>A room-mode object as the scene holds it (inactive while its fields are set, then woken).</summary>
    static T Mode<T>(System.Action<T> set) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        // Built inactive so set fills the mode's fields before it wakes, and the AudioSource and
        // Animator are on the object before the mode component is added.
        go.SetActive(false);
        go.AddComponent<AudioSource>();
        go.AddComponent<Animator>();
        var mode = go.AddComponent<T>();
        set(mode);
        go.SetActive(true);
        return mode;
    }

    static Slider NewSlider(string name) => new GameObject(name).AddComponent<Slider>();
    static GameObject Animated(string name) { var go = new GameObject(name); go.AddComponent<Animator>(); return go; }

    /// <summary>A room that was met before: the panel closes by itself and its startEvent starts the mode.</summary>
    static Instructions SeenRoom(GameManager gm, int roomTypeId, UnityEngine.Events.UnityAction start)
    {
        // With the room type marked as met, the panel closes by itself; the last test sees it
        // start the room about a second later without a press.
        gm.saveLoad.wasGameTypeEncountered[roomTypeId] = true;
        return NewInstructions(roomTypeId, start);
    }

    /// <summary>The player's swing: a PlayerProjectile hitbox on the player's body put onto the target for a few frames.</summary>
    static void Strike(Vector3 at, float damage = 100)
    {
        var player = GameManager.instance.playerAttack.gameObject;
        var swing = new GameObject("Swing");
        // Inactive while it is set up, then placed on the target after waking; as a child of the
        // player it moves with the player's Rigidbody2D.
        swing.SetActive(false);
        swing.tag = "PlayerProjectile";
        swing.transform.SetParent(player.transform);
        swing.AddComponent<CircleCollider2D>().isTrigger = true;
        swing.GetComponent<CircleCollider2D>().radius = 0.3f;
        swing.AddComponent<PlayerDamage>().damage = damage;
        swing.SetActive(true);
        swing.transform.position = at;
        Frames(3);
        // Destroy takes effect at the end of the frame, so one more frame passes before the next
        // strike.
        Object.Destroy(swing);
        Frames(1);
    }

    /// <summary>Kills what is alive until the stairs open (or the frame budget ends).</summary>
    static void FightUntilCleared(Stairs stairs, int maxFrames = 3000)
    {
        // Stops as soon as the stairs open, or after maxFrames frames even if they never do;
        // callers then assert isOpened themselves.
        for (int i = 0; i < maxFrames && !stairs.isOpened; i++)
        {
            // Kills whatever is alive each frame, since room modes keep spawning until their goal
            // is met.
            if (GameManager.instance.enemyListAlive.Count > 0) KillAll();
            Frames(1);
        }
    }


    /// <summary>Walks the player (its ground collider) onto a spot for a few frames.</summary>
    static void StandOn(Vector3 at, int frames = 4)
    {
        // Moves the player's root, and the ground and body colliders move with it.
        GameManager.instance.playerAttack.transform.position = at;
        Frames(frames);
    }

    static GameObject PlatePrefab(string name)
    {
        var plate = Engine.NewPrefab(name);
        // On the Obstacles layer and a trigger, so the player can stand on it.
        plate.layer = LayerMask.NameToLayer("Obstacles");
        plate.AddComponent<BoxCollider2D>().isTrigger = true;
        plate.AddComponent<Animator>();
        var p = plate.AddComponent<PressurePlate>();
        // Both events are created empty so the plate has events to invoke.
        p.triggerFunction = new UnityEngine.Events.UnityEvent();
        p.unTriggerFunction = new UnityEngine.Events.UnityEvent();
        return plate;
    }


    /// <summary>The treasure room scene: three chests, the arrows and texts, buttons wired to ChangeSelectionButton and
    /// ConfirmSelection, chat vote clouds (hidden), and the relics that the save has unlocked (all common).</summary>
    static TreasureRoom NewTreasureRoom(GameManager gm, int[] unlocked, bool outfit = false)
    {
        // An unlocked array of 261 entries with only the given ids set to 1; each of those ids
        // also gets a four-line text: name, description, a line "2", and flavour.
        gm.saveLoad.unlockedRelics = new int[261];
        foreach (var id in unlocked)
        {
            gm.saveLoad.unlockedRelics[id] = 1;
            gm.relicNamesAndDescriptions[id] = "Relic " + id + "\nDescription " + id + "\n2\nFlavour";
        }
        var rs = gm.runSettings;
        rs.outfitDissabledRelics = new List<List<int>> { new List<int>(), new List<int>(), new List<int>() };
        // ??= keeps any outfit list the test set earlier, as the outfit test does;
        // gemSpecificRelics below follows the same rule for the gem test.
        rs.outfitSpecificRelics ??= new List<List<int>> { new List<int>(), new List<int>(), new List<int>() };
        rs.runDissabledRelics = new List<int>();
        // Four negative relics are left open to the run.
        rs.runAvailableNegativeRelics = new List<int> { 60, 61, 62, 63 };
        gm.gemSpecificRelics ??= new List<int>();
        gm.allNegativeRelics = new List<int>();

        var go = new GameObject("TreasureRoom");
        go.SetActive(false);
        var room = go.AddComponent<TreasureRoom>();
        room.isOutfitTreasure = outfit;
        room.arrowsAnim = Animated("Arrows").GetComponent<Animator>();
        room.nameDescriptionAnim = Animated("NameDescription").GetComponent<Animator>();
        room.cameraTarget = new GameObject("CameraTarget");
        var cam = new GameObject("CameraController");
        cam.SetActive(false);
        room.cameraController = cam.AddComponent<CameraController>();
        room.relicOutline = new GameObject("Outline").AddComponent<SpriteRenderer>();
        room.relicName = new GameObject("RelicName").AddComponent<TextMeshProUGUI>();
        room.relicDescription = new GameObject("RelicDescription").AddComponent<TextMeshProUGUI>();
        room.rarityColors = new[] { Color.white, Color.red, Color.black, new Color(0, 0, 1, 1) };
        room.chestMaterials = new[] { new Material(), new Material(), new Material() };
        room.levelUpHeader = new GameObject("LevelUpHeader");
        room.twitchIcon = new GameObject("TwitchIcon").AddComponent<Image>();
        room.twitchTimerText = new GameObject("TwitchTimer").AddComponent<TextMeshProUGUI>();
        room.relicSprites = new SpriteRenderer[3];
        room.chestAnimators = new Animator[3];
        room.particels = new ParticleSystem[3];
        room.infoTextClouds = new RelicInfoTextCloud[3];
        for (int i = 0; i < 3; i++)
        {
            var chest = new GameObject("Chest" + i);
            // The chests stand in a row at x = -2.125, 0 and 2.125, all at y = 5.
            chest.transform.position = new Vector3((i - 1) * 2.125f, 5, 0);
            room.chestAnimators[i] = chest.AddComponent<Animator>();
            chest.AddComponent<SpriteRenderer>();
            room.relicSprites[i] = new GameObject("RelicSprite" + i).AddComponent<SpriteRenderer>();
            room.particels[i] = new GameObject("Particles" + i).AddComponent<ParticleSystem>();
            var cloud = new GameObject("Cloud" + i);
            cloud.SetActive(false);
            room.infoTextClouds[i] = cloud.AddComponent<RelicInfoTextCloud>();
            room.infoTextClouds[i].text = new GameObject("CloudText" + i).AddComponent<TextMeshProUGUI>();
            room.infoTextClouds[i].votesText = new GameObject("CloudVotes" + i).AddComponent<TextMeshProUGUI>();
        }
        room.buttonLeft = new GameObject("Left").AddComponent<Button>();
        // The left and right buttons step the selection by -1 and +1.
        room.buttonLeft.onClick.AddListener(() => room.ChangeSelectionButton(-1));
        room.buttonRight = new GameObject("Right").AddComponent<Button>();
        room.buttonRight.onClick.AddListener(() => room.ChangeSelectionButton(1));
        room.buttonSelect = new GameObject("Select").AddComponent<Button>();
        room.buttonSelect.onClick.AddListener(room.ConfirmSelection);
        go.SetActive(true);
        return room;
    }

    /// <summary>
    /// Joins every digit in each chest's relic sprite name into one number, so a sprite named
    /// "relic30" gives 30; the sprites must carry the relic's id as their only digits.
    /// </summary>
    static int[] Offered(TreasureRoom room) => room.relicSprites.Select(r => int.Parse(new string(r.sprite.name.Where(char.IsDigit).ToArray()))).ToArray();


    /// <summary>Clears the room and walks the player off and back onto the open stairs.</summary>
    static void ClearAndTakeStairs(Stairs stairs)
    {
        // Walking off to (50, 50) and back makes the player enter the open stairs' trigger fresh.
        stairs.RoomCleared();
        StandOn(new Vector3(50, 50, 0));
        StandOn(stairs.transform.position);
    }


    /// <summary>
    /// A crystal-mode room whose crystal prefab is a trigger on the Obstacles layer, with one base
    /// sprite on a child renderer.
    /// </summary>
    static GM_Crystals CrystalRoom()
    {
        var prefab = Engine.NewPrefab("Crystal");
        prefab.layer = LayerMask.NameToLayer("Obstacles");
        prefab.AddComponent<Animator>();
        prefab.AddComponent<BoxCollider2D>().isTrigger = true;
        var crystal = prefab.AddComponent<Crystal>();
        crystal.baseSprite = new[] { new Sprite() };
        crystal.sprite = Child(prefab, "Sprite").AddComponent<SpriteRenderer>();
        return Mode<GM_Crystals>(m =>
        {
            m.crystalPrefab = prefab;
            m.timerBar = Animated("TimerBar");
            m.timerBarHandle = NewSlider("Handle");
            m.timerText = new GameObject("Timer").AddComponent<TextMeshProUGUI>();
            m.fastClearSign = new GameObject("FastClear");
            m.fastClearSign.SetActive(false);
        });
    }

    /// <summary>
    /// Presses the named action on the manager's PlayerInput, as a real button press would.
    /// </summary>
    static void Press(string action) => GameManager.instance.playerInput.actions[action].Press();

    /// <summary>Kills every living enemy through its own hit path.</summary>
    static void KillAll()
    {
        // ToList copies the alive list first, since each lethal Hit takes the enemy out of that
        // list while it is walked.
        foreach (var e in GameManager.instance.enemyListAlive.ToList())
            e.Hit(1000, Vector3.zero, new List<int>());
    }

    /// <summary>
    /// The loaded scene's name is how the tests read where the stairs sent the run.
    /// </summary>
    static string ActiveScene() => SceneManager.GetActiveScene().name;

    // ---- J29: room start and exit ----

    [Fact]
    public void FirstMeetingShowsTutorialConfirmStartsRoomAndClearedStairsSaveRunAndLoadNextRoom()
    {
        // Room 0 of type 7, met for the first time, so the tutorial panel waits for a confirm.
        var gm = Manager(currentRoom: 0);
        var attack = Scene(gm);
        var stairs = NewStairs();
        bool started = false;
        var panel = NewInstructions(7, () => started = true);
        Frames(3);
        // The player cannot move while the panel is up.
        Assert.False(attack.canMove);
        Assert.Equal(1, panel.myAnim.GetInteger("ActionNum"));
        Assert.True(gm.pauseMenu.gamepadCursorControl.activeSelf);
        Assert.False(started);

        // The Attack action confirms the panel.
        Press("Attack");
        Frames(2);
        Assert.True(started);
        Assert.True(gm.saveLoad.wasGameTypeEncountered[7]);
        Assert.Equal(2, panel.myAnim.GetInteger("ActionNum"));
        Assert.False(gm.pauseMenu.gamepadCursorControl.activeSelf);
        Assert.Same(stairs, gm.roomStairs);
        Assert.NotNull(gm.collectableCloset);
        // On start the player is placed at the stairs' position.
        Assert.Equal(stairs.transform.position, attack.transform.position);

        stairs.RoomCleared();
        Frames(1);
        Assert.True(stairs.isOpened);
        Assert.Equal(1, gm.runSettings.roomsClearedThisRun);
        // Clearing sets the player's CoinMagnet to a scale of 100 on each axis.
        Assert.Equal(new Vector3(100, 100, 100), attack.transform.Find("CoinMagnet").localScale);

        // The player stands on the stairs from the room's start, so it steps off and back on to
        // trigger the exit.
        attack.transform.position = new Vector3(50, 50, 0);
        Frames(3);
        attack.transform.position = stairs.transform.position;
        Engine.Seconds(1.5f);
        // Taking the stairs marks room 0 cleared in column 6 of the floor map and writes run.json
        // to the data folder.
        Assert.Equal(1, gm.runSettings.dungeonLevels[0][6]);
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(DataFolder, "run.json")));
        Engine.RunUntil(() => ActiveScene() == "LevelSelect", 120);
        Assert.Equal("LevelSelect", ActiveScene());
    }

    // ---- J31-J36: room modes ----

    [Fact]
    public void KillCountRoomSpawnsBatchesOnWalkableNodesUntilTheCountIsKilledThenOpensStairs()
    {
        var gm = Manager();
        Scene(gm);
        var stairs = NewStairs();
        var room = Mode<GM_EnemyCount>(m =>
        {
            m.progressBar = Animated("Bar");
            m.progressBarHandle = NewSlider("Handle");
            m.progressText = new GameObject("Count").AddComponent<Text>();
        });
        // The panel's startEvent calls StartEnemyCountGM, the way the scene's panel starts this
        // mode.
        SeenRoom(gm, 1, room.StartEnemyCountGM);
        Assert.True(Engine.RunUntil(() => gm.enemyListAlive.Count > 0, 400));
        Assert.True(room.canSpawn);
        // Spawned enemies are parented to the room and stand on walkable A* nodes.
        Assert.All(gm.enemyListAlive, e => Assert.Same(room.transform, e.transform.parent));
        Assert.All(gm.enemyListAlive, e => Assert.True(gm.IsItWalkableNoScan(e.transform.position)));
        Assert.False(stairs.isOpened);

        FightUntilCleared(stairs);
        Assert.True(stairs.isOpened);
        Assert.Equal(room.numberOfEnemies, room.killedCount);
        Assert.Equal(room.numberOfEnemies, gm.runSettings.enemiesKilledThisRound);
        // The counter reads 0 of the total once every enemy is killed.
        Assert.Equal("0/" + room.numberOfEnemies, room.progressText.text);
    }

    [Fact]
    public void TimedRoomStartsFromTheSceneAndClearsWhenItsCountIsKilled()
    {
        var gm = Manager();
        Scene(gm);
        var stairs = NewStairs();
        GM_Timer room = null;
        // The lambda reads `room` when the event fires; the panel closes only after Mode below has
        // assigned it, and SendMessage reaches StartGame whatever its access level.
        SeenRoom(gm, 2, () => room.SendMessage("StartGame"));
        room = Mode<GM_Timer>(m =>
        {
            m.progressBarHandle = NewSlider("Handle");
            m.progressText = new GameObject("Count").AddComponent<Text>();
        });
        Frames(2);
        // The timed room sets 18 enemies.
        Assert.Equal(18, room.numberOfEnemies);
        Assert.True(Engine.RunUntil(() => gm.enemyListAlive.Count > 0, 400));
        // Enemies come in batches of one to five at a time.
        Assert.InRange(gm.enemyListAlive.Count, 1, 5);

        // 6000 frames, since the timer's batches take longer to run through than the count room's.
        FightUntilCleared(stairs, 6000);
        Assert.True(stairs.isOpened);
        Assert.Equal(room.numberOfEnemies, room.killedCount);
        Assert.Equal("0/" + room.numberOfEnemies, room.progressText.text);
    }

    [Fact]
    public void CrystalRoomWavesComeFromLiveCrystalsAndBreakingAllOpensStairs()
    {
        var gm = Manager();
        Scene(gm);
        var stairs = NewStairs();
        var room = CrystalRoom();
        SeenRoom(gm, 3, room.StartGame);
        Frames(1);
        // Nine crystals on a normal room, all parented to the room.
        Assert.Equal(9, room.crystals.Length);
        Assert.All(room.crystals, c => Assert.Same(room.transform, c.transform.parent));

        // No wave in the first two seconds; later waves bring nine enemies, one per live crystal.
        Engine.Seconds(2);
        Assert.Empty(gm.enemyListAlive);
        Assert.True(Engine.RunUntil(() => gm.enemyListAlive.Count == 9, 1200));
        Assert.True(room.hasSpawnedAtLeastOnce);

        room.crystals[0].HP = 1;
        // A 0.5 hit against 1 HP leaves the crystal standing.
        Strike(room.crystals[0].transform.position, 0.5f);
        Assert.False(room.crystals[0].isDestroyed);
        foreach (var c in room.crystals) Strike(c.transform.position);
        Assert.All(room.crystals, c => Assert.True(c.isDestroyed));
        Assert.Equal(0, room.crystalCount);
        // A wave has already spawned, so the fast-clear sign stays off.
        Assert.False(room.fastClearSign.activeSelf);
        Assert.True(stairs.isOpened);
        // Each broken crystal adds one to this counter, nine in all.
        Assert.Equal(9, gm.saveLoad.allStatsCounter[57]);
    }

    [Fact]
    public void IdolRoomSmashedIdolsReleaseTheirFloorEnemiesAndTheRoomClearsWhenAllAreDead()
    {
        var gm = Manager();
        Scene(gm);
        var stairs = NewStairs();
        var prefab = Engine.NewPrefab("Idol");
        prefab.layer = LayerMask.NameToLayer("Obstacles");
        prefab.AddComponent<BoxCollider2D>().isTrigger = true;
        var idol = prefab.AddComponent<EnemyIdol>();
        idol.myAnim = prefab.AddComponent<Animator>();
        idol.idolObject = Child(prefab, "Idol");
        idol.idolSpriteRenderer = idol.idolObject.AddComponent<SpriteRenderer>();
        idol.idolFloorObjects = Enumerable.Range(0, 4).Select(i => { var f = Child(prefab, "Floor" + i); f.SetActive(false); return f; }).ToArray();
        var room = Mode<GM_Idols>(m =>
        {
            m.enemyIdols = new List<EnemyIdol>();
            m.enemyIdolPrefab = prefab;
            m.idolSprites = Enumerable.Range(0, 16).Select(i => new Sprite { name = "idol" + i }).ToArray();
        });
        SeenRoom(gm, 4, room.StartGame);
        Frames(1);
        var idols = room.enemyIdols.ToList();
        // Three idols carrying enemy ids 1, 2 and 3; the second idol shows sprite "idol1".
        Assert.Equal(3, idols.Count);
        Assert.Equal(new[] { 1, 2, 3 }, idols.Select(i => i.enemyID));
        Assert.Equal("idol1", idols[1].idolSpriteRenderer.sprite.name);
        Engine.Seconds(1);

        // The first swing does not break an idol; the second does, and the object is destroyed,
        // which Unity's bool test then reports as false.
        Strike(idols[0].transform.position);
        Assert.True(idols[0]);
        Strike(idols[0].transform.position);
        Assert.False(idols[0]);
        // Smashing the first idol raises the next idol to height 1 and shows its first floor
        // object.
        Assert.Equal(1, idols[1].currentHeight);
        Assert.True(idols[1].idolFloorObjects[0].activeSelf);
        Engine.Seconds(0.5f);
        // The first idol lets out one enemy of type 1.
        Assert.Equal(new[] { 1 }, gm.enemyListAlive.Select(e => e.enemyTypeID));

        for (int i = 1; i < 3; i++) { Strike(idols[i].transform.position); Strike(idols[i].transform.position); }
        Engine.Seconds(1);
        var spawned = Object.FindObjectsOfType<EnemyBase>();              // a swing may also have cut down an enemy
        // Each idol lets out as many enemies as its id: 1 + 2 + 3 = 6 in total, two of type 2 and
        // three of type 3.
        Assert.Equal(1 + 2 + 3, spawned.Length);
        Assert.Equal(2, spawned.Count(e => e.enemyTypeID == 2));
        Assert.Equal(3, spawned.Count(e => e.enemyTypeID == 3));
        Engine.Seconds(1.5f);
        Assert.False(stairs.isOpened);
        // The stairs stay shut until these released enemies are dead.
        FightUntilCleared(stairs, 200);
        Assert.True(stairs.isOpened);
        // Three idols smashed add three to this counter.
        Assert.Equal(3, gm.saveLoad.allStatsCounter[55]);
    }

    [Fact]
    public void KingOfTheHillChargesOnlyWhileThePlayerStandsOnThePlateThenClearsWhenTheRoomIsEmpty()
    {
        var gm = Manager();
        Scene(gm);
        var stairs = NewStairs();
        new GameObject("Ripple").AddComponent<RipplePostProcessor>();
        var plate = Object.Instantiate(PlatePrefab("Hill"), new Vector3(3, 3, 0), Quaternion.identity).GetComponent<PressurePlate>();
        // A two-way plate reports both stepping on and stepping off; the mode turns this off once
        // the hill is fully charged.
        plate.isTwoWaySwitch = true;
        var room = Mode<GM_KingOfTheHill>(m => { m.plate = plate; m.powerBarHandle = NewSlider("Power"); });
        SeenRoom(gm, 5, room.StartGame);
        Frames(1);
        // With nine as the base count, the charge target is 9 * 1.25 = 11.25.
        Assert.Equal(9 * 1.25f, room.maxCharge, 3);
        // 90 frames off the plate build no charge and spawn nothing.
        StandOn(new Vector3(-4, -4, 0), 90);
        Assert.Equal(0, room.currentCharge);
        Assert.Empty(gm.enemyListAlive);

        StandOn(plate.transform.position, 1);
        Assert.True(plate.isPressed);
        Engine.Seconds(5);
        // Charge grows about one per second on the plate, so 5 s gives about 5, while three to
        // five enemies arrive.
        Assert.InRange(room.currentCharge, 4.5f, 5.1f);
        Assert.InRange(gm.enemyListAlive.Count, 3, 5);
        StandOn(new Vector3(-4, -4, 0));
        Assert.False(plate.isPressed);
        float charge = room.currentCharge;
        Engine.Seconds(1);
        // Off the plate the charge holds where it was.
        Assert.Equal(charge, room.currentCharge);

        StandOn(plate.transform.position, 1);
        Assert.True(Engine.RunUntil(() => room.currentCharge >= room.maxCharge, 1200));
        // Full charge turns the plate one-way and leaves the stairs shut until the room is empty.
        Assert.True(Engine.RunUntil(() => !plate.isTwoWaySwitch, 120));
        Assert.False(stairs.isOpened);
        FightUntilCleared(stairs, 300);
        Assert.True(stairs.isOpened);
    }

    [Fact]
    public void PressurePlatesEachPressSpawnsAWaveNearItAndTheLastPressThenAnEmptyRoomOpensStairs()
    {
        var gm = Manager();
        Scene(gm);
        var stairs = NewStairs();
        var room = Mode<GM_PressurePlates>(m =>
        {
            m.presurePlates = new List<PressurePlate>();
            m.pressurePlate = PlatePrefab("Plate");
            m.counter = Animated("Counter").GetComponent<Animator>();
            m.presurePlateSlider = NewSlider("Plates");
            m.presurePlateCountText = new GameObject("PlatesText").AddComponent<TextMeshProUGUI>();
        });
        SeenRoom(gm, 6, room.StartGame);
        Engine.Seconds(1.5f);
        var plates = Object.FindObjectsOfType<PressurePlate>();
        // Two plates placed, so the counter starts at "0/2".
        Assert.Equal(2, plates.Length);
        Assert.Equal("0/2", room.presurePlateCountText.text);

        StandOn(plates[0].transform.position);
        // Stepping off and back on the same plate does not count it twice: the text stays at
        // "1/2".
        StandOn(plates[0].transform.position + new Vector3(8, 8, 0));
        StandOn(plates[0].transform.position);
        Assert.Equal("1/2", room.presurePlateCountText.text);
        Engine.Seconds(1);
        // A press spawns a wave of five, all within 4.6 units of that plate.
        Assert.Equal(5, gm.enemyListAlive.Count);
        Assert.All(gm.enemyListAlive, e => Assert.InRange(Vector2.Distance(e.transform.position, plates[0].transform.position), 0, 4.6f));
        KillAll();
        Engine.Seconds(2);
        // With a plate still unpressed, an empty room does not open the stairs.
        Assert.False(stairs.isOpened);

        StandOn(plates[1].transform.position);
        Assert.Equal("2/2", room.presurePlateCountText.text);
        Engine.Seconds(1.5f);
        Assert.False(stairs.isOpened);
        // After the last press the stairs open only once the room is empty.
        FightUntilCleared(stairs, 300);
        Assert.True(stairs.isOpened);
    }

    // ---- J30: treasure room ----

    [Fact]
    public void TreasureRoomOffersThreeUnlockedRelicsTheArrowsAndConfirmPickOneThenLevelSelect()
    {
        var gm = Manager();
        var attack = Scene(gm);
        var room = NewTreasureRoom(gm, new[] { 5, 30, 31 });
        Frames(1);
        var offered = Offered(room);
        // With exactly three relics unlocked, all three are offered in some order; the middle
        // chest's name shows first.
        Assert.Equal(new[] { 5, 30, 31 }, offered.OrderBy(i => i));
        Assert.False(attack.canMove);
        Assert.Equal(gm.GetRelicTexts(offered[1])[0], room.relicName.text);
        Engine.Seconds(2.5f);
        // After 2.5 s the arrows animator reads ActionNum 1.
        Assert.Equal(1, room.arrowsAnim.GetInteger("ActionNum"));

        room.buttonLeft.onClick.Invoke();
        // Selection -1 shows offered[0], so selection s stands for chest slot s + 1; one more left
        // wraps to 1, the last chest.
        Assert.Equal(-1, room.currentSelection);
        Assert.Equal(gm.GetRelicTexts(offered[0])[0], room.relicName.text);
        room.buttonLeft.onClick.Invoke();
        Assert.Equal(1, room.currentSelection);
        int slot = System.Array.IndexOf(offered, 5);
        // Steps right through the Navigate action, releasing it between steps, until the chest
        // holding relic 5 is selected.
        while (room.currentSelection != slot - 1) { gm.playerInput.actions["Navigate"].SetValue(new Vector2(1, 0)); Frames(1); gm.playerInput.actions["Navigate"].SetValue(Vector2.zero); Frames(1); }
        Press("Submit");
        Frames(1);
        // Submit takes relic 5, leaves another offered relic out, and grants one free upgrade.
        Assert.Contains(5, gm.runSettings.currentRelics);
        Assert.DoesNotContain(offered[(slot + 1) % 3], gm.runSettings.currentRelics);
        Assert.Equal(1, gm.runSettings.freeUpgrades);
        Assert.Equal(1, room.chestAnimators[(slot + 1) % 3].GetInteger("ActionNum"));
        // The camera is pointed at the chosen chest.
        Assert.Same(room.chestAnimators[slot].gameObject, room.cameraController.target);
        room.buttonRight.onClick.Invoke();
        // After a confirm the arrows no longer change the selection.
        Assert.Equal(slot - 1, room.currentSelection);

        Engine.RunUntil(() => ActiveScene() == "LevelSelect", 300);
        Assert.Equal("LevelSelect", ActiveScene());
        // The run then holds the one chosen relic plus currentCurse more.
        Assert.Equal(1 + gm.runSettings.currentCurse, gm.runSettings.currentRelics.Count);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(5)]                                           // the rare bucket is empty: the common relics are offered
    public void OutfitTreasureRoomOffersTwoOutfitRelicsAndGoesWhereTheRoomArraySays(int playerLevel)
    {
        var gm = Manager(roomType5: 1);
        gm.runSettings.nextLevelReady = true;
        gm.runSettings.currentPlayerLevel = playerLevel;
        // Outfit relics in three lists: 40 and 41 in the first, 42 in the second, the third empty.
        gm.runSettings.outfitSpecificRelics = new List<List<int>> { new List<int> { 40, 41 }, new List<int> { 42 }, new List<int>() };
        Scene(gm);
        var room = NewTreasureRoom(gm, new[] { 40, 41, 42, 30 }, outfit: true);
        Frames(1);
        // Entering the room uses up the level-up flag.
        Assert.False(gm.runSettings.nextLevelReady);
        Assert.Equal(new[] { 40, 41 }, Offered(room).Take(2).OrderBy(i => i));
        Engine.Seconds(2.5f);
        room.buttonRight.onClick.Invoke();
        // Right from the start gives -1, then left gives 0, so selecting takes the relic in chest
        // slot 1.
        Assert.Equal(-1, room.currentSelection);
        room.buttonLeft.onClick.Invoke();
        Assert.Equal(0, room.currentSelection);
        room.buttonSelect.onClick.Invoke();
        Assert.Contains(Offered(room)[1], gm.runSettings.currentRelics);
        // Row 5 of the floor map is 1 here, so the run goes back to the TreasureRoom scene.
        Engine.RunUntil(() => ActiveScene() == "TreasureRoom", 300);
        Assert.Equal("TreasureRoom", ActiveScene());
    }

    [Fact]
    public void GemTreasureRoomTakesTheGemFlagAndOffersOnlyGemRelics()
    {
        var gm = Manager();
        gm.nextTreasureIsGem = true;
        gm.gemSpecificRelics = new List<int> { 50, 51 };
        Scene(gm);
        var room = NewTreasureRoom(gm, new[] { 50, 51, 30, 31 }, outfit: true);
        Frames(1);
        // The gem flag becomes the room's own and is cleared on the manager, the level-up header
        // is hidden, and only the two gem relics are offered.
        Assert.True(room.isGemTreasure);
        Assert.False(gm.nextTreasureIsGem);
        Assert.False(room.levelUpHeader.activeSelf);
        Assert.Equal(new[] { 50, 51 }, Offered(room).Take(2).OrderBy(i => i));
    }

    /// <summary>
    /// Each row is: room index, the value in the floor map's column 5, whether a level-up is ready,
    /// whether a gem equip is open, and the scene the stairs should load.
    /// </summary>
    [Theory]
    [InlineData(0, 1, false, false, "TreasureRoom")]
    [InlineData(0, 2, false, false, "MainMenu")]
    [InlineData(0, 3, false, true, "ChestScene")]
    [InlineData(0, 3, false, false, "OutfitTreasureRoom")]
    [InlineData(0, 0, true, false, "OutfitTreasureRoom")]
    [InlineData(2, 0, false, false, "LevelSelect")]
    [InlineData(2, 1, false, false, "TreasureRoom")]
    public void StairsChooseTheNextSceneFromTheFloorMap(int room, int roomType5, bool levelUpReady, bool gemEquip, string next)
    {
        var gm = Manager(currentRoom: room, roomType5: roomType5);
        gm.runSettings.nextLevelReady = levelUpReady;
        gm.runSettings.gemEquipAvailable = gemEquip;
        Scene(gm);
        var stairs = NewStairs();
        Frames(1);
        ClearAndTakeStairs(stairs);
        Assert.True(Engine.RunUntil(() => ActiveScene() == next, 120));
        Assert.Equal(1, gm.runSettings.dungeonLevels[room][6]);
        // The next treasure is a gem one only when column 5 holds 3 and no gem equip is open; the
        // last of the three rooms, index 2, makes it a boss treasure.
        Assert.Equal(roomType5 == 3 && !gemEquip, gm.nextTreasureIsGem);
        Assert.Equal(room == 2, gm.nextTreasureIsBossTreasure);
        // Taking the stairs always clears gemEquipAvailable.
        Assert.False(gm.runSettings.gemEquipAvailable);
    }

    [Fact]
    public void PastHalfTheFloorTheStairsStageOneBossPreviewBeforeOpening()
    {
        // Floor 2, room 1 of three: clearing this room first stages the boss preview before the
        // stairs open.
        var gm = Manager(currentRoom: 1);
        gm.runSettings.levelNumber = 2;
        Scene(gm);
        var stairs = NewStairs();
        stairs.audioSource = stairs.gameObject.AddComponent<AudioSource>();
        stairs.orbitalStrikePrefab = Engine.NewPrefab("OrbitalStrike");
        Frames(1);
        stairs.RoomCleared();
        Assert.False(stairs.isOpened);
        Engine.Seconds(4);
        // Within four seconds orbital strikes appear while the stairs stay shut.
        Assert.NotEmpty(Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("OrbitalStrike")));
        Assert.False(stairs.isOpened);
        Assert.True(Engine.RunUntil(() => stairs.isOpened, 600));
        Assert.True(gm.runSettings.bossTelegraphed);
        Assert.Equal(1, gm.runSettings.roomsClearedThisRun);

        var next = NewStairs();
        Frames(1);
        next.RoomCleared();
        // With the boss already telegraphed, the next stairs open at once on clear.
        Assert.True(next.isOpened);
    }

    [Fact]
    public void NecroCatDigsUpALootPileWhenTheRoomIsCleared()
    {
        var gm = Manager();
        // Relic 66 in the run brings the cat into play.
        gm.runSettings.currentRelics.Add(66);
        Scene(gm);
        var stairs = NewStairs();
        var go = new GameObject("NecroCat");
        go.SetActive(false);
        var cat = go.AddComponent<NecroCat>();
        cat.aiPath = go.AddComponent<AIPath>();
        cat.aiPath.maxSpeed = 4;
        cat.destinationSetter = go.AddComponent<AIDestinationSetter>();
        cat.myAnim = go.AddComponent<Animator>();
        cat.randomPosition = Engine.NewPrefab("DigSpot");
        go.SetActive(true);
        Engine.Seconds(1);
        // While the room runs, the cat follows the player.
        Assert.Same(gm.playerAttack.transform, cat.destinationSetter.target);

        stairs.RoomCleared();
        Assert.True(cat.roomIsFinished);
        // On clear it heads off to dig, then comes back to the player within six seconds.
        Assert.NotSame(gm.playerAttack.transform, cat.destinationSetter.target);
        Engine.Seconds(6);
        Assert.Same(gm.playerAttack.transform, cat.destinationSetter.target);
        int coins = Object.FindObjectsOfType<Coin>().Length;
        int hearts = gm.collectableCloset.transform.childCount;
        // The pile is either three or four coins or one heart in the collectable closet.
        Assert.True(coins is 3 or 4 || hearts == 1, coins + " coins, " + hearts + " hearts");
    }

    [Fact]
    public void CollectableClosetBringsBackTheLeftoversOfThePreviousRoom()
    {
        var gm = Manager();
        gm.runSettings.currentRelics.Add(144);
        // Relic 144 at value 3; the test checks the relic procs once the leftovers are brought
        // back.
        gm.relicNormalValues[144] = 3;
        Scene(gm);                                              // no leftovers yet
        var stairs = NewStairs();
        Frames(1);
        Assert.Equal(0, gm.collectableCloset.transform.childCount);
        foreach (var left in new[] { gm.energyDrop, gm.powerUpManager.soulHealthDrop, gm.powerUpManager.temporaryHealthDrop })
            Object.Instantiate(left, Vector3.zero, Quaternion.identity, gm.collectableCloset.transform);
        ClearAndTakeStairs(stairs);
        // Taking the stairs records the leftovers by object name, in closet order.
        Assert.Equal(new[] { "EnergyDrop(Clone)", "SoulHealthDrop1(Clone)", "TemporaryHealthDrop1(Clone)" }, gm.runSettings.remainingCollectablesList);
        Assert.True(Engine.RunUntil(() => ActiveScene() == "LevelSelect", 120));

        // A new room scene on the same manager, standing for the next room.
        Scene(gm);
        NewStairs();
        Frames(2);
        // The closet is filled again with the same three objects, in the same order.
        Assert.Equal(new[] { "EnergyDrop(Clone)", "SoulHealthDrop1(Clone)", "TemporaryHealthDrop1(Clone)" },
            gm.collectableCloset.transform.Cast<Transform>().Select(t => t.name));
        Assert.Contains(144, gm.procketRelics.currentProckedRelics);
        NoErrors();
    }

    [Fact]
    public void CrystalsBrokenBeforeTheFirstWaveGiveTheFastClearReward()
    {
        // Hard set to 1 in every floor row gives 18 crystals instead of 9.
        var gm = Manager(hard: 1);
        Scene(gm);
        var stairs = NewStairs();
        var room = CrystalRoom();
        SeenRoom(gm, 3, room.StartGame);
        Frames(1);
        Assert.Equal(18, room.crystals.Length);
        foreach (var c in room.crystals) Strike(c.transform.position);
        Assert.False(room.hasSpawnedAtLeastOnce);
        Assert.True(room.fastClearSign.activeSelf);
        // Breaking all crystals before any wave shows the fast-clear sign and drops between 5 and
        // 9 + 2 * 18 = 45 coins.
        Assert.InRange(Object.FindObjectsOfType<Coin>().Length, 5, 9 + 2 * 18);
        Assert.True(stairs.isOpened);
        // Sixteen seconds later no wave has come.
        Engine.Seconds(16);
        Assert.Empty(gm.enemyListAlive);
    }

    [Fact]
    public void ASeenRoomStartsByItselfAndRoomStartRelicsApply()
    {
        var gm = Manager();
        // Relic 230 at value 2 is in the run and the room starts marked as hit.
        gm.runSettings.currentRelics.Add(230);
        gm.relicNormalValues[230] = 2;
        gm.wasHitThisRoom = true;
        var attack = Scene(gm);
        NewStairs();
        int starts = 0;
        var panel = SeenRoom(gm, 9, () => starts++);
        Engine.Seconds(0.5f);
        // Half a second in, the panel shows ActionNum 3 and the room has not started; by one
        // second it has started once and shows 2.
        Assert.Equal(3, panel.myAnim.GetInteger("ActionNum"));
        Assert.Equal(0, starts);
        Assert.False(attack.canMove);
        Engine.Seconds(0.5f);
        Assert.Equal(1, starts);
        Assert.Equal(2, panel.myAnim.GetInteger("ActionNum"));
        // The room start clears the hit flag, drops two energy drops into the closet and procs
        // relic 230.
        Assert.False(gm.wasHitThisRoom);
        Assert.Equal(2, gm.collectableCloset.transform.Cast<Transform>().Count(t => t.name.StartsWith("EnergyDrop")));
        Assert.Contains(230, gm.procketRelics.currentProckedRelics);
        // Calling the start effects again does not start the room a second time.
        panel.OnRoomStartEffects();
        Assert.Equal(1, starts);
    }
}
