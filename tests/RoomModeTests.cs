// J37-J43 room modes: protection statue, charge statue, gold challenge, relic-hunt traps, push pillars, cleric challenge,
// props and traps. Each mode starts where the scene starts it (the instructions' startEvent method), spawns its enemies
// through GameManager on the A* stand-in's walkable nodes, and ends in Stairs.RoomCleared.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static EnemyTests;
using Object = UnityEngine.Object;

/// <summary>
/// Builds a small playable room per test, with a game manager, pools, sounds, three 16 by 12 grid
/// graphs, stairs and a player. Then it drives one room mode through scripted seconds and frames
/// and checks enemy counts, coins, animator states and whether the stairs opened.
/// </summary>
public class RoomModeTests : EngineTest
{
    /// <summary>
    /// The room's game manager, rebuilt by each call to Room and read by every helper that counts
    /// enemies, coins or run settings.
    /// </summary>
    GameManager gm;
    /// <summary>
    /// The root player object, which tests move to step onto plates, switches, traps and props.
    /// </summary>
    GameObject player;
    /// <summary>
    /// The room's exit stairs; most tests end by checking their isOpened flag.
    /// </summary>
    Stairs stairs;

    // ---- the room: game manager with its run parts, pools, sounds, A* graphs, stairs and a small player ----

    void Room(int floor = 1, bool bigRoom = false, string scene = null)
    {
        // LoadScene only finishes on a later frame, so one frame is run before the game manager is
        // built into the newly active scene.
        if (scene != null) { UnityEngine.SceneManagement.SceneManager.LoadScene(scene); Frames(1); }
        // The setup callback gives the manager its drop prefabs and an animated target indicator
        // before the helper finishes creating it.
        gm = NewGameManager(g =>
        {
            DropPrefabs(g);
            g.targetIndicator = Engine.NewPrefab("TargetIndicator");
            g.targetIndicator.AddComponent<Animator>();
        });
        // The pooler gets a debris prefab with a body and sprite, set into its private propDebris
        // field; breaking a prop spawns pieces of this prefab.
        var pooler = NewPooler();
        var debris = Engine.NewPrefab("PropDebris").AddComponent<PropDebris>();
        debris.body2D = debris.gameObject.AddComponent<Rigidbody2D>();
        debris.spriteRenderer = debris.gameObject.AddComponent<SpriteRenderer>();
        SetPrivate(pooler, "propDebris", debris);
        // Lets the new manager and pooler run their start-up for one frame before the run settings
        // are written over.
        Frames(1);

        // the run as the locker room starts it, on the given floor
        gm.modifierRelics ??= new int[0];
        // The run settings are created first, and the lines after it overwrite relics, floor and
        // rooms, so the new-run defaults do not decide these values.
        gm.SetNewRunSettings(false);
        // Each test begins with no relics; the prop test adds relic 46 by hand later.
        gm.runSettings.currentRelics = new List<int>();
        gm.runSettings.levelNumber = floor;
        gm.runSettings.playerMaxLevel = 10;
        // four rooms of the floor map, the first one being played: progression 0.25 (no boss preview yet)
        gm.runSettings.dungeonLevels = Enumerable.Range(1, 4).Select(i => new[] { i, 1, 1, 1, bigRoom ? 1 : 0, 0, 0 }).ToList();
        // Room index 0 of four rooms, which the statue tests use as progression 0.25 in their
        // expected maximums.
        gm.runSettings.currentRoom = 0;
        // The level bar is present but disabled.
        new GameObject("LevelBar").AddComponent<PlayerLevelManager>().enabled = false;
        gm.collectableCloset = new GameObject("CollectableCloset").AddComponent<CollectableCloset>();

        var sounds = new GameObject("GameSoundEffects");
        // The three audio sources are parented under GameSoundEffects before that component is
        // added, so they already exist when its Awake runs.
        for (int i = 0; i < 3; i++) new GameObject("Source" + i).AddComponent<AudioSource>().transform.SetParent(sounds.transform);
        gm.soundEffetcs = sounds.AddComponent<GameSoundEffects>();

        // the room's A* object: small room, big-room walls and 3x3 traps, one size, walls block
        var astar = new GameObject("A*").AddComponent<AstarPath>();
        // Each pass adds one identical 16 by 12 graph centred on the origin with node size 1,
        // covering x from -8 to 8 and y from -6 to 6.
        for (int i = 0; i < 3; i++)
        {
            var graph = (GridGraph)astar.data.AddGraph(typeof(GridGraph));
            graph.center = Vector3.zero;
            graph.SetDimensions(16, 12, 1);
            // Only colliders on the Wall layer make nodes unwalkable. The table test relies on
            // this when it adds a Wall-layer crate and scans again.
            graph.collision.mask = LayerMask.GetMask("Wall");
        }
        // Marks nodes walkable or blocked from the colliders present now. Walls added later need
        // another Scan to count.
        astar.Scan();

        // Camera objects tagged and parented as the scene holds them, with the controller and
        // ripple processor that room modes may call.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.SetParent(new GameObject("CameraHolder").transform);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>();
        camera.AddComponent<RipplePostProcessor>();

        // the player as the run scene holds it, with the HUD parts it reads
        RoomTests.Hud();
        // The player is kept inactive while its components are added and wired. Unity delays Awake
        // on an inactive object, so every reference is set before any player script starts.
        player = new GameObject("Player") { tag = "Player" };
        player.SetActive(false);
        var attack = player.AddComponent<PlayerAttack>();
        attack.body2D = player.AddComponent<Rigidbody2D>();
        attack.myAnim = player.AddComponent<Animator>();
        player.AddComponent<PlayerMovement>();
        var health = player.AddComponent<PlayerHealth>();
        // Health shares the attack's body and animator, so both scripts act on the same
        // Rigidbody2D and Animator.
        health.playerAttack = attack;
        health.body2D = attack.body2D;
        health.myAnim = attack.myAnim;
        health.sprite = player.AddComponent<SpriteRenderer>();
        health.missText = Engine.NewPrefab("MissText");
        // A CoinMagnet child object under the player, with no components added.
        new GameObject("CoinMagnet").transform.SetParent(player.transform, false);
        // A small trigger-sized circle tagged PlayerGround. Pressure plates, switches and spike
        // traps detect the player through child colliders like this one when the player is moved
        // onto them.
        var ground = new GameObject("PlayerGround") { tag = "PlayerGround" };
        ground.transform.SetParent(player.transform, false);
        ground.AddComponent<CircleCollider2D>().radius = 0.2f;
        // A second circle tagged Player, which enemy projectiles such as the trap's spikes can
        // hit.
        var body = new GameObject("PlayerBody") { tag = "Player" };
        body.transform.SetParent(player.transform, false);
        body.AddComponent<CircleCollider2D>().radius = 0.2f;
        player.SetActive(true);

        // Room stairs start at a random location; only deeper relic-hunt stairs are made with room
        // set to false.
        stairs = NewStairs("Stairs", room: true);
        // Plain animated objects found by name through Anim, so tests can read the ActionNum each
        // mode sets on them.
        foreach (var name in new[] { "Instructions", "Controls", "ProgressBar" }) new GameObject(name).AddComponent<Animator>();
        Frames(1);
    }

    /// <summary>
    /// Makes a stairs object whose roomStairs and randomStartingLocation flags both follow room,
    /// with a collectable-closet prefab it can use.
    /// </summary>
    static Stairs NewStairs(string name, bool room)
    {
        var go = new GameObject(name);
        go.AddComponent<Animator>();
        var s = go.AddComponent<Stairs>();
        s.roomStairs = room;
        s.randomStartingLocation = room;
        s.collectabaleCloset = Engine.NewPrefab("CollectableClosetPrefab");
        return s;
    }

    /// <summary>
    /// Reads an instance field of any visibility by reflection and casts it to T. A wrong name
    /// makes GetField return null, and the call then throws.
    /// </summary>
    static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    /// <summary>A plain EnemyBase enemy prefab (a peasant) as the floor's enemy slots hold it.</summary>
    static GameObject EnemyPrefab(string name, int typeId, float hp = 30) => EnemyPrefab<ShovelEnemy>(name, typeId, hp).gameObject;

    /// <summary>Floor 1's enemy slots (peasant, pitchfork guy, blacksmith), each a plain enemy of its type id.</summary>
    void FloorOneEnemies()
    {
        gm.shovelPeasant = EnemyPrefab("ShovelPeasant", 1);
        gm.pitchforksGuy = EnemyPrefab("PitchforksGuy", 2);
        gm.blackSmith = EnemyPrefab("BlackSmith", 3);
    }

    /// <summary>A player attack's hitbox laid over the point, its weapon carried by the player's body (statues, pillars and
    /// props have no body of their own).</summary>
    static void Strike(Vector3 at, float damage, string tag = "PlayerProjectile", params int[] ids) => EnemyTests.Strike(at, damage, tag, true, ids);

    /// <summary>The player cuts down every enemy alive now.</summary>
    void KillAlive()
    {
        // Copies the list first, because each kill removes the enemy from enemyListAlive while the
        // loop still walks it. 1000 damage is well above the 30 HP the prefabs get.
        foreach (var e in gm.enemyListAlive.ToList()) Strike(e.transform.position, 1000);
        // Two frames let the death handling run before counts are read.
        Frames(2);
    }

    /// <summary>
    /// The number of enemies the manager currently lists as alive.
    /// </summary>
    int Alive => gm.enemyListAlive.Count;

    /// <summary>A room controller object with its sounds, slider bar and animator, as the scene holds it.</summary>
    static T Controller<T>(out Slider bar) where T : MonoBehaviour
    {
        // Animator, audio source and collider are added before the controller T, so they already
        // exist when T's Awake runs. The collider is 1 by 1.5, the same size used for a pillar.
        var go = new GameObject(typeof(T).Name);
        go.AddComponent<Animator>();
        go.AddComponent<AudioSource>();
        go.AddComponent<BoxCollider2D>().size = new Vector2(1, 1.5f);
        var c = go.AddComponent<T>();
        // The slider is a separate object that is not parented; callers assign it to the
        // controller's bar field themselves.
        bar = new GameObject("PowerBar").AddComponent<Slider>();
        return c;
    }

    /// <summary>
    /// Find sees only active objects and returns null for a missing name, so asking for an absent
    /// object throws.
    /// </summary>
    static Animator Anim(string name) => GameObject.Find(name).GetComponent<Animator>();

    // =====================================================================================================
    // J37 protection statue

    [Fact]
    public void ProtectionStatueFillsFromPlayerHitsWhileWavesSpawnAndThenClearsTheRoom()
    {
        Room();
        FloorOneEnemies();
        var statue = Controller<GM_ProtectionStatue>(out var bar);
        statue.powerBarHandle = bar;
        statue.transform.position = new Vector3(3, 0, 0);
        Frames(1);
        // Progression 0.25 gives 300 × √(0.25 × 9 + 1) = 300 × √3.25 ≈ 540.8. Two 300-point hits
        // fill the statue: 300 after the first, then 600 capped to 540.8.
        float max = 300 * Mathf.Sqrt(0.25f * 9 + 1);
        Assert.Equal(max, statue.maxStatuePower, 2);
        Assert.Equal(max, bar.maxValue, 2);
        // ActionNum 1 shows the instructions as soon as the room is up, before StartGame is
        // called.
        Assert.Equal(1, Anim("Instructions").GetInteger("ActionNum"));

        statue.StartGame();                                   // the instructions' startEvent
        // 0.6 seconds is enough for the start sequence to show controls and bar and add the target
        // indicator under the statue.
        Engine.Seconds(0.6f);
        Assert.Equal(1, Anim("Controls").GetInteger("ActionNum"));
        Assert.Equal(1, Anim("ProgressBar").GetInteger("ActionNum"));
        Assert.Equal(1, statue.transform.childCount);          // the target indicator
        Engine.Seconds(2.5f);
        // After 3.1 seconds in all the first wave of three stands; six seconds later a second wave
        // of three brings the total to six.
        Assert.Equal(3, Alive);                               // first wave of three on walkable nodes
        Engine.Seconds(6f);
        Assert.Equal(6, Alive);

        // The hit is laid over the statue, and the statue's power takes the full 300 damage.
        Strike(statue.transform.position, 300);
        Assert.Equal(300, statue.currentStatuePower);
        Assert.Equal(1, statue.transform.GetChild(0).GetComponent<Animator>().GetInteger("ActionNum"));   // the indicator pulses
        Assert.False(stairs.isOpened);
        Engine.Seconds(1f);
        // The bar does not jump: one second after reaching 300 it is somewhere between 250 and
        // 300.
        Assert.InRange(bar.value, 250, 300);                  // the bar eases to the charge

        Strike(statue.transform.position, 300);
        Assert.Equal(max, statue.currentStatuePower, 2);      // capped
        // Filling the statue opens the stairs and counts one cleared room in the run.
        Assert.True(stairs.isOpened);
        Assert.Equal(2, statue.GetComponent<Animator>().GetInteger("ActionNum"));
        Assert.Equal(1, gm.runSettings.roomsClearedThisRun);
        Engine.Seconds(7f);
        // Counted with FindObjectsOfType rather than the alive list, so any new spawn would show
        // even before it registers. Seven seconds is longer than the six-second wave gap.
        Assert.Equal(6, Object.FindObjectsOfType<ShovelEnemy>().Length);   // no wave after the statue is charged
        // Hitting a full statue keeps it at the cap.
        Strike(statue.transform.position, 300);
        Assert.Equal(max, statue.currentStatuePower, 2);
        NoErrors();
    }

    // =====================================================================================================
    // J38 charge statue

    [Fact]
    public void ChargeStatueChargesFromKillsClearsTheRoomAndItsRippleKillsTheRest()
    {
        Room();
        FloorOneEnemies();
        var statue = Controller<GM_ChargeStatue>(out var bar);
        statue.powerBarHandle = bar;
        statue.enemyParticles = Engine.NewPrefab("EnemyParticles");
        // An audio clip for the blip, set before the first frame.
        statue.chargeBlip = new AudioClip { name = "blip" };
        Frames(1);
        // While it is active the statue registers itself on the game manager; kills charge it
        // through this reference.
        Assert.Same(statue, gm.chargeStatue);
        // 300 × √(0.25 × 20 + 1) = 300 × √6 ≈ 734.8. The test expects 100 charge per kill, so the
        // eighth kill passes the maximum.
        float max = 300 * Mathf.Sqrt(0.25f * 20 + 1);
        Assert.Equal(max, statue.maxCharge, 2);

        statue.StartGame();
        // Starting twice during the start wait must not double the waves: 2.9 seconds later
        // exactly three enemies stand.
        statue.StartGame();                                   // a second start during the first one's wait
        Engine.Seconds(0.6f);
        Assert.True(gm.playerAttack.canMove);
        Assert.Equal(1, Anim("Controls").GetInteger("ActionNum"));
        statue.StartGame();                                   // a second start does nothing more
        Engine.Seconds(2.3f);
        Assert.Equal(3, Alive);

        // Three kills bring the charge to 300. A particle object spawns for each kill, giving
        // three in all.
        KillAlive();
        Engine.Seconds(2f);
        Assert.Equal(300, statue.currentCharge, 1);
        Assert.Equal(300, bar.value, 1);
        Assert.Equal(3, Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("EnemyParticles")));
        Assert.False(stairs.isOpened);

        // Each pass waits out the six-second gap to the next wave of three and kills it, so the
        // charge reaches 900, above 734.8.
        for (int wave = 0; wave < 2; wave++) { Engine.Seconds(6f); KillAlive(); }   // 9 kills in all
        Engine.Seconds(1.5f);
        Assert.True(stairs.isOpened);
        Assert.Equal(2, statue.GetComponent<Animator>().GetInteger("ActionNum"));
        // Once charged the statue clears its registration on the manager, so later kills no longer
        // charge it.
        Assert.Null(gm.chargeStatue);

        // enemies still standing when it is charged are struck by the statue's ripple (its animation event)
        gm.SpawnEnemyFromCurrentFloor(1, new Vector3(-4, 2, 0));
        gm.SpawnEnemyFromCurrentFloor(2, new Vector3(4, -2, 0));
        Frames(1);
        Assert.Equal(2, Alive);
        // Called directly, as the statue's animation would call it.
        statue.CreateRipple();
        Engine.Seconds(0.5f);
        // Half a second after the ripple both enemies are dead, wherever they stand in the room.
        Assert.Equal(0, Alive);
        Engine.Seconds(7f);
        Assert.Equal(0, Alive);                               // no more waves
        NoErrors();
    }

    [Fact]
    public void ChargeStatueInABigRoomNeedsDoubleChargeAndSpawnsFiveAWaveUpToFifteen()
    {
        Room(bigRoom: true);
        FloorOneEnemies();
        var statue = Controller<GM_ChargeStatue>(out var bar);
        statue.powerBarHandle = bar;
        statue.enemyParticles = Engine.NewPrefab("EnemyParticles");
        Frames(1);
        // The same formula doubled for the big room: 2 × 734.8 ≈ 1469.7.
        Assert.Equal(2 * 300 * Mathf.Sqrt(0.25f * 20 + 1), statue.maxCharge, 2);
        statue.StartGame();
        Engine.Seconds(3.2f);
        // Waves in a big room bring five enemies each.
        Assert.Equal(5, Alive);
        // Eighteen seconds are three more wave gaps, which would bring 20. The count stops at 15.
        Engine.Seconds(6f * 3);
        Assert.Equal(15, Alive);                              // capped
        NoErrors();
    }

    // =====================================================================================================
    // J39 gold challenge

    GM_GoldChallenge GoldRoom(out ChallengeRoomSwitch[] switches, out FireballTrap[] traps)
    {
        // Sets floor 1's enemy slots, builds the gold challenge and wires its private sound, trap
        // and switch fields. Finally it gives the manager an inactive relic-info cloud that the
        // switches show and hide.
        FloorOneEnemies();
        var go = new GameObject("GoldChallenge");
        var gold = go.AddComponent<GM_GoldChallenge>();
        SetPrivate(gold, "audioSource", go.AddComponent<AudioSource>());
        SetPrivate(gold, "newWaveSound", new AudioClip { name = "wave" });
        SetPrivate(gold, "quitSound", new AudioClip { name = "quit" });
        var fireball = Engine.NewPrefab("Fireball");
        fireball.AddComponent<Rigidbody2D>();
        // Four fireball traps in a column at x = -7, at y from -4 to 2, each shooting right at
        // speed 4.
        traps = Enumerable.Range(0, 4).Select(i =>
        {
            var t = new GameObject("FireballTrap" + i);
            t.transform.position = new Vector3(-7, -4 + 2 * i, 0);
            var trap = t.AddComponent<FireballTrap>();
            trap.isBossTrap = true;                           // waits for the challenge to start it
            trap.fireBall = fireball;
            trap.shootDirection = Vector3.right;
            trap.projectileSpeed = 4;
            trap.myAnim = t.AddComponent<Animator>();
            return trap;
        }).ToArray();
        SetPrivate(gold, "fireballTraps", traps);
        switches = new ChallengeRoomSwitch[2];
        // Switch 0 is Continue at (-3, 4) and switch 1 is Leave at (3, 4). Each has a 1 by 1
        // trigger that the player's child colliders meet when the player is moved onto its
        // position.
        for (int i = 0; i < 2; i++)
        {
            var s = new GameObject(i == 0 ? "ContinueSwitch" : "LeaveSwitch");
            s.transform.position = new Vector3(i == 0 ? -3 : 3, 4, 0);
            var box = s.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = Vector2.one;
            var sw = s.AddComponent<ChallengeRoomSwitch>();
            sw.switchNum = i;
            sw.myAnim = s.AddComponent<Animator>();
            // The confirm press is the player input's Attack action, so tests press Attack to
            // choose.
            sw.confirmAction = UnityEngine.InputSystem.InputActionReference.Create(gm.playerInput.actions["Attack"]);
            SetPrivate(sw, "goldChallengeGM", gold);
            SetPrivate(sw, "infoBubbleTarget", s);
            switches[i] = sw;
        }
        // The challenge holds only the switches' animators and sets ActionNum on them: 1 while a
        // choice is offered, 0 otherwise.
        SetPrivate(gold, "switches", switches.Select(s => s.myAnim).ToArray());
        var cloud = new GameObject("RelicInfoCloud").AddComponent<RelicInfoTextCloud>();
        cloud.text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        cloud.rectTransform = cloud.gameObject.AddComponent<RectTransform>();
        gm.relicInfoTextCloud = cloud;
        // The cloud starts hidden. The tests then check that standing on a switch shows it and
        // leaving hides it.
        cloud.gameObject.SetActive(false);
        Frames(1);
        return gold;
    }

    /// <summary>Waits for the wave to come, clears it and waits for the pay-out; returns the coins paid.</summary>
    int ClearWave(int expected)
    {
        // 1.2 seconds for the wave to appear, then the count is checked against expected.
        Engine.Seconds(1.2f);
        Assert.Equal(expected, Alive);
        KillAlive();
        // The coin count is read half a second after the kills, and the return is what arrives in
        // the next 3.5 seconds.
        Engine.Seconds(0.5f);
        int before = Coins;
        Engine.Seconds(3.5f);
        return Coins - before;
    }

    [Fact]
    public void GoldChallengeRunsWavesPaysCoinsAndTheSwitchesContinueOrLeave()
    {
        Room();
        var gold = GoldRoom(out var switches, out var traps);

        // Waits 1.6 seconds before the first ClearWave. With the 1.2 seconds inside ClearWave, the
        // first wave is counted 2.8 seconds after the start.
        gold.StartGoldChallengeGM();                          // the instructions' startEvent
        Engine.Seconds(0.6f);
        Assert.Equal(1, Anim("Controls").GetInteger("ActionNum"));
        Assert.True(gm.playerAttack.canMove);
        Engine.Seconds(1f);
        Assert.Equal(9, ClearWave(8));                        // 6 peasants, 2 pitchfork guys; 10 coins in 3 heaps: 3 each
        // After the pay-out both switches offer their choice and the stairs stay shut.
        Assert.All(switches, s => Assert.Equal(1, s.myAnim.GetInteger("ActionNum")));
        Assert.False(stairs.isOpened);

        // the player walks onto Continue: its text shows, the confirm press starts the next wave
        player.transform.position = switches[0].transform.position;
        // Two frames let the trigger enter run, which shows the switch text and sets
        // isMakingDecision.
        Frames(2);
        Assert.True(gm.relicInfoTextCloud.gameObject.activeSelf);
        Assert.Equal("Continue", gm.relicInfoTextCloud.text.text);
        Assert.True(gm.isMakingDecision);
        gm.playerInput.actions["Attack"].Press();
        Frames(1);
        // Confirming Continue sets both switches back to 0 until the wave is over.
        Assert.All(switches, s => Assert.Equal(0, s.myAnim.GetInteger("ActionNum")));
        gm.playerInput.actions["Attack"].Press();             // a press while the wave runs is ignored
        Frames(1);
        Assert.Equal(18, ClearWave(10));                      // 20 coins in 6 heaps: 3 each

        // then off it (the text goes) and onto Leave: the challenge ends and the stairs open
        player.transform.position = Vector3.zero;
        // Moving off the switch leaves its trigger, hiding the text and ending the decision.
        Frames(2);
        Assert.False(gm.relicInfoTextCloud.gameObject.activeSelf);
        Assert.False(gm.isMakingDecision);
        player.transform.position = switches[1].transform.position;
        Frames(2);
        Assert.True(gm.relicInfoTextCloud.gameObject.activeSelf);
        Assert.Equal("Leave", gm.relicInfoTextCloud.text.text);
        gm.playerInput.actions["Attack"].Press();
        Frames(1);
        // Leave ends the challenge at once: the stairs open and every trap's ActionNum goes to 0.
        Assert.True(stairs.isOpened);
        Assert.All(traps, t => Assert.Equal(0, t.myAnim.GetInteger("ActionNum")));
        NoErrors();
    }

    [Fact]
    public void GoldChallengeThirdWaveFiresTheTrapsAndOnFloorOneEndsTheChallenge()
    {
        Room();
        var gold = GoldRoom(out var switches, out var traps);
        gold.StartGoldChallengeGM();
        Engine.Seconds(1.5f);
        ClearWave(8);
        // ConfirmSelection(0) is the same choice the Continue switch makes, so waves can be
        // started without walking to it.
        gold.ConfirmSelection(0);                             // Continue, as its switch calls it
        ClearWave(10);
        gold.ConfirmSelection(0);
        Engine.Seconds(1.2f);
        Assert.Equal(14, Alive);                              // 6 + 4 + 4 blacksmiths
        // The third wave starts the traps, each with ActionNum 1. A second later at least one
        // fireball per trap has been fired.
        Assert.All(traps, t => Assert.Equal(1, t.myAnim.GetInteger("ActionNum")));
        Engine.Seconds(1f);
        Assert.True(Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("Fireball(")) >= 4);
        KillAlive();
        Engine.Seconds(0.5f);
        int before = Coins;
        Engine.Seconds(3.5f);
        Assert.Equal(36, Coins - before);                  // 40 coins in 12 heaps: 3 each
        Assert.All(traps, t => Assert.Equal(0, t.myAnim.GetInteger("ActionNum")));
        Assert.True(stairs.isOpened);                         // floor 1 ends after three waves
        Assert.All(switches, s => Assert.Equal(0, s.myAnim.GetInteger("ActionNum")));
        // After floor 1's third wave, another Continue spawns nothing.
        gold.ConfirmSelection(0);                             // no fourth wave
        Engine.Seconds(1.5f);
        Assert.Equal(0, Alive);
        Assert.Equal("", gold.GetSwitchDescription(2));
        NoErrors();
    }

    // =====================================================================================================
    // J40 relic-hunt traps

    GM_Traps TrapRoom(out Stairs deeper)
    {
        // The relic pickup prefab the trap room places in its end room, with its confirm press
        // bound to Attack and four rarity colours.
        gm.pickUpableRelic = Engine.NewPrefab("Relic");
        var relic = gm.pickUpableRelic.AddComponent<RelicPickup>();
        relic.confirmAction = UnityEngine.InputSystem.InputActionReference.Create(gm.playerInput.actions["Attack"]);
        SetPrivate(relic, "sprite", gm.pickUpableRelic.AddComponent<SpriteRenderer>());
        SetPrivate(relic, "spriteOutline", gm.pickUpableRelic.AddComponent<SpriteOutline>());
        SetPrivate(relic, "rarityColors", new[] { Color.white, Color.white, Color.white, Color.red });

        // the trap room pieces: a pressure plate at the piece's far end
        var pieces = Enumerable.Range(0, 3).Select(i =>
        {
            var p = Engine.NewPrefab("TrapPiece" + i);
            var piece = p.AddComponent<TrapRoomPiece>();
            var plate = Child(p, "PressurePlate");
            plate.transform.localPosition = new Vector3(12, 0, 0);
            var box = plate.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = Vector2.one;
            piece.presurePlate = plate.AddComponent<PressurePlate>();
            return p;
        }).ToArray();

        var go = new GameObject("GM_Traps");
        go.AddComponent<AudioSource>();
        var traps = go.AddComponent<GM_Traps>();
        // The room picks from these pieces. How many it lays out follows the hunt room number.
        traps.trapRoomPieces = pieces;
        traps.endRoom = new GameObject("EndRoom");
        traps.levelIndicator = new GameObject("LevelIndicator").AddComponent<SpriteRenderer>();
        traps.levelIndicatorSprites = Enumerable.Range(0, 4).Select(i => new Sprite { name = "stage" + i }).ToArray();
        traps.counter = new GameObject("Counter").AddComponent<Animator>();
        traps.presurePlateSlider = new GameObject("PlateSlider").AddComponent<Slider>();
        traps.presurePlateCountText = new GameObject("PlateCount").AddComponent<TextMeshProUGUI>();
        // Objects listed here are turned off in the last stage, as the second relic-hunt test
        // checks.
        traps.room4excludedObjects = new[] { new GameObject("BigAreaTrigger") };
        traps.endStairs = stairs;
        // The deeper stairs are not room stairs, so they keep the fixed spot they were made at,
        // and they are flagged as the relic hunt's way further down.
        deeper = NewStairs("DeeperStairs", room: false);
        deeper.isRelicHuntDeeperStaircase = true;
        traps.deeperStairs = deeper;
        return traps;
    }

    /// <summary>The pressure plates of the pieces laid out, wired to their piece as the prefab wires them.</summary>
    static PressurePlate[] LaidPlates() => Object.FindObjectsOfType<TrapRoomPiece>().Select(p =>
    {
        p.presurePlate.triggerFunction.AddListener(p.PresurePlatePressed);
        return p.presurePlate;
    }).ToArray();

    [Fact]
    public void RelicHuntLaysOutPiecesAndEachPlateReachedCountsUntilBothStairsOpen()
    {
        // The GM_Traps scene is loaded first, and the hunt room and rarity are set before the trap
        // room is built, so its start-up reads them.
        Room(scene: "GM_Traps");
        gm.currentRelicHuntRoom = 1;
        gm.currentHuntRoomRarity = 1;
        var traps = TrapRoom(out var deeper);
        Frames(2);
        Assert.Equal("stage1", traps.levelIndicator.sprite.name);
        // In both relic-hunt tests roomDificultyInt is one more than currentRelicHuntRoom and
        // equals the number of plates laid out.
        Assert.Equal(2, traps.roomDificultyInt);
        var plates = LaidPlates();
        Assert.Equal(2, plates.Length);
        Assert.Equal(new[] { 0f, 16f }, Object.FindObjectsOfType<TrapRoomPiece>().Select(p => p.transform.position.x).OrderBy(x => x));
        Assert.Equal(new Vector3(30, 0, 0), traps.endRoom.transform.position);
        var relic = Object.FindObjectsOfType<RelicPickup>().Single();
        // The relic is placed 2 units right of and 2.5 up from the end room at (30, 0), and never
        // as a relic the hunt has disabled.
        Assert.Equal(new Vector3(32, 2.5f, 0), relic.transform.position);
        Assert.DoesNotContain(relic.relicID, gm.runSettings.relicHuntDissabledRelics);
        Assert.Equal(2, traps.presurePlateSlider.maxValue);

        traps.StartGame();                                    // the instructions' startEvent
        Engine.Seconds(0.6f);
        Assert.True(gm.playerAttack.canMove);
        Assert.Equal(1, traps.counter.GetInteger("ActionNum"));
        // The counter shows plates reached over plates laid out, starting from zero.
        Assert.Equal("0/2", traps.presurePlateCountText.text);

        // the player's feet reach the first plate: a checkpoint and a few coins
        int coins = Coins;
        // FindObjectsOfType gives no set order, so plates[0] may be either piece; the counts
        // checked here do not depend on which.
        player.transform.position = plates[0].transform.position;
        Frames(3);
        Assert.Equal("1/2", traps.presurePlateCountText.text);
        Assert.InRange(Coins - coins, 2, 5);
        Assert.False(stairs.isOpened);
        // Stepping off the plate and back on must not count it a second time.
        player.transform.position = plates[0].transform.position + Vector3.up * 3;
        Frames(2);
        player.transform.position = plates[0].transform.position;   // stepping on it again counts nothing
        Frames(2);
        Assert.Equal("1/2", traps.presurePlateCountText.text);

        player.transform.position = plates[1].transform.position;
        Frames(3);
        Assert.Equal("2/2", traps.presurePlateCountText.text);
        // With every plate reached below the last stage, both the exit stairs and the deeper
        // stairs open.
        Assert.True(stairs.isOpened);
        Assert.True(deeper.isOpened);
        NoErrors();
    }

    [Fact]
    public void RelicHuntLastStageOpensOnlyTheExitAndTakesOutTheBigRoomParts()
    {
        Room(scene: "GM_Traps");
        gm.currentRelicHuntRoom = 3;
        var traps = TrapRoom(out var deeper);
        Frames(2);
        Assert.Equal(4, traps.roomDificultyInt);
        Assert.False(traps.room4excludedObjects[0].activeSelf);
        var plates = LaidPlates();
        Assert.Equal(4, plates.Length);
        // Four pieces but only three distinct names, so one kind is laid twice.
        Assert.Equal(4, Object.FindObjectsOfType<TrapRoomPiece>().Select(p => p.name).Distinct().Count() + 1);   // three kinds, one repeated
        foreach (var plate in plates) { player.transform.position = plate.transform.position; Frames(3); }
        Assert.Equal("4/4", traps.presurePlateCountText.text);
        Assert.True(stairs.isOpened);
        // The last stage opens the exit but not the deeper stairs.
        Assert.False(deeper.isOpened);
        NoErrors();
    }

    // =====================================================================================================
    // J41 push pillars

    static void OnlyMeets(string layer, params string[] others)
    {
        // Makes the named layer collide only with the listed layers, by setting ignore for each of
        // the 32 layers against it. This changes Physics2D's layer collision matrix, not a setting
        // of any one object.
        int l = LayerMask.NameToLayer(layer);
        var keep = others.Select(LayerMask.NameToLayer).ToList();
        for (int i = 0; i < 32; i++) Physics2D.IgnoreLayerCollision(l, i, !keep.Contains(i));
    }

    PilarGM PillarRoom()
    {
        // Seeds Unity's random generator so the pillar shapes and floor places come out the same
        // each run.
        Random.seed = 11;                                     // one fixed layout of the seals and pillars
        OnlyMeets("PilarFloor", "PilarBase");                 // a seal feels only the pillars' bases
        var pilar = Engine.NewPrefab("Pilar");
        pilar.AddComponent<Rigidbody2D>();
        pilar.AddComponent<Animator>();
        var p = pilar.AddComponent<Pilar>();
        p.boxCollider = pilar.AddComponent<BoxCollider2D>();
        p.boxCollider.isTrigger = true;
        p.boxCollider.size = new Vector2(1, 1.5f);
        p.audioSource = pilar.AddComponent<AudioSource>();
        p.shape = Child(pilar, "Shape").AddComponent<SpriteRenderer>();
        p.shapeBack = Child(pilar, "ShapeBack").AddComponent<SpriteRenderer>();
        // The base is a 0.1-radius circle on PilarBase. Through OnlyMeets it is the only part of a
        // pillar the floor's 1.2-radius trigger reacts to.
        var pilarBase = Child(pilar, "Base");
        pilarBase.layer = LayerMask.NameToLayer("PilarBase");
        pilarBase.AddComponent<CircleCollider2D>().radius = 0.1f;

        var floor = Engine.NewPrefab("PilarFloor");
        floor.layer = LayerMask.NameToLayer("PilarFloor");
        var f = floor.AddComponent<PilarFloor>();
        f.pilarPrefab = pilar;
        f.childShape = Child(floor, "Shape").AddComponent<SpriteRenderer>();
        f.particleSystem1 = Child(floor, "Particles").AddComponent<ParticleSystem>();
        var area = floor.AddComponent<CircleCollider2D>();
        area.isTrigger = true;
        area.radius = 1.2f;

        var go = new GameObject("PilarGM");
        go.AddComponent<AudioSource>();
        var gmPilar = go.AddComponent<PilarGM>();
        gmPilar.timerBar = new GameObject("TimerBar");
        gmPilar.timerBar.AddComponent<Animator>();
        gmPilar.timerBarHandle = gmPilar.timerBar.AddComponent<Slider>();
        gmPilar.timerText = new GameObject("TimerText").AddComponent<TextMeshProUGUI>();
        // Five shapes and five gradients to choose from. The pillar test expects three floors with
        // three different shapes, each floor's shape matching its pillar.
        gmPilar.shapes = Enumerable.Range(0, 5).Select(i => new Sprite { name = "shape" + i }).ToArray();
        gmPilar.gradients = Enumerable.Range(0, 5).Select(i => new Gradient { colorKeys = new[] { new GradientColorKey(new Color(0.2f * i, 0, 0, 1), 0) } }).ToArray();
        gmPilar.pilarFloorPrefab = floor;
        gmPilar.fastClearSign = new GameObject("FastClear");
        // The fast-clear sign starts hidden. It is shown only when all floors are sealed before
        // the first wave.
        gmPilar.fastClearSign.SetActive(false);
        // Two frames for PilarGM to lay out three floors, each with its pillar.
        Frames(2);
        return gmPilar;
    }

    /// <summary>The pillar slides up to its seal (as the player's pushes bring it) and the seal draws it in.</summary>
    static void PushOnto(PilarFloor floor)
    {
        // 0.6 units to the right is inside the floor's 1.2-radius trigger. After 1.5 seconds the
        // seal has pulled the pillar to its exact centre.
        floor.pilar.transform.position = floor.transform.position + new Vector3(0.6f, 0, 0);
        Engine.Seconds(1.5f);
    }

    [Fact]
    public void PillarsPushedByHitsSealTheirFloorsAndAFastClearPaysABonus()
    {
        Room();
        FloorOneEnemies();
        var room = PillarRoom();
        var floors = Object.FindObjectsOfType<PilarFloor>();
        Assert.Equal(3, floors.Length);
        Assert.Equal(3, Object.FindObjectsOfType<Pilar>().Length);
        Assert.All(floors, f => Assert.Equal(f.shapeSprite, f.pilar.shape.sprite));
        Assert.Equal(3, floors.Select(f => f.shapeSprite.name).Distinct().Count());

        room.StartGame();                                     // the instructions' startEvent
        Engine.Seconds(0.6f);
        Assert.True(gm.playerAttack.canMove);
        Assert.Equal(1, Anim("Controls").GetInteger("ActionNum"));

        // a melee hit shoves the pillar away from the player, at least at the least speed
        var pilar = floors[0].pilar;
        // The player stands one unit left of the pillar, so the hit pushes toward positive x.
        pilar.transform.position = new Vector3(0, 3, 0);
        player.transform.position = new Vector3(-1, 3, 0);
        var body = pilar.GetComponent<Rigidbody2D>();
        Strike(pilar.transform.position, 5);
        Assert.True(body.velocity.x > 0);
        // The push speed lies between 6.9 and 22.1.
        Assert.InRange(body.velocity.magnitude, 6.9f, 22.1f);
        Frames(1);
        Assert.True(pilar.audioSource.enabled);               // it rumbles while it slides
        // The pillar is stopped again so it does not slide away before it is pushed onto its
        // floor.
        body.velocity = Vector2.zero;

        int coins = Coins;
        foreach (var f in floors) PushOnto(f);
        Assert.All(floors, f => Assert.True(f.pilar.isLocked));
        Assert.All(floors, f => Assert.Equal(f.transform.position, f.pilar.transform.position));
        // Sealing all three before StartGame's countdown first runs out counts as a fast clear.
        Assert.True(room.fastClearSign.activeSelf);            // all sealed before the first wave
        // Sealing pays between 5 and 15 coins, the upper end allowing 3 times 2 above 9.
        Assert.InRange(Coins - coins, 5, 9 + 3 * 2);
        Assert.True(stairs.isOpened);
        // Sixteen seconds is longer than the 15-second countdown, yet no enemies come after the
        // room is clear.
        Engine.Seconds(16f);
        Assert.Equal(0, Alive);                               // the countdown stopped
        NoErrors();
    }

    [Fact]
    public void PillarCountdownLocksThePillarsAndUnsealedFloorsSpawnUntilTheFightEnds()
    {
        Room();
        FloorOneEnemies();
        var room = PillarRoom();
        var floors = Object.FindObjectsOfType<PilarFloor>();
        // One floor is sealed before the start, so it is not a fast clear.
        PushOnto(floors[0]);
        Assert.False(room.fastClearSign.activeSelf);
        room.StartGame();
        // The start wait plus the full 15-second countdown leaves the timer at "0".
        Engine.Seconds(0.5f + 15.5f);
        Assert.Equal("0", room.timerText.text);
        Engine.Seconds(1.5f);
        // Each unsealed floor spawns three enemies, so two unsealed floors give six. Their pillars
        // are locked with their colliders off while the fight lasts.
        Assert.Equal(6, Alive);                               // three at each unsealed floor
        Assert.True(room.hasSpawnedAtLeastOnce);
        Assert.All(floors.Skip(1), f => Assert.True(f.pilar.isLocked));
        Assert.All(floors.Skip(1), f => Assert.False(f.pilar.boxCollider.enabled));

        KillAlive();
        Engine.Seconds(0.5f);
        // Killing the wave unlocks the pillars and the countdown restarts from 15.
        Assert.Equal("15", room.timerText.text);              // the countdown starts again
        Assert.All(floors.Skip(1), f => Assert.False(f.pilar.isLocked));
        Assert.False(floors[0].pilar.boxCollider.enabled);    // a sealed pillar stays put
        Assert.Equal(floors[0].transform.position, floors[0].pilar.transform.position);
        PushOnto(floors[1]);
        PushOnto(floors[2]);
        Assert.True(stairs.isOpened);
        Assert.False(room.fastClearSign.activeSelf);
        NoErrors();
    }

    // =====================================================================================================
    // J42 cleric challenge

    [Fact]
    public void ClericChallengeButtonLoadsItsSceneWhichFillsTheRoomWithClerics()
    {
        // the challenge scene: its A* room with a wall across the middle, and the challenge object
        Room(floor: 2);
        // A 16 by 2 box on the Wall layer centred on the origin, covering y from -1 to 1 across
        // the room.
        var wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("Wall") };
        wall.AddComponent<BoxCollider2D>().size = new Vector2(16, 2);
        gm.basicCleric = EnemyPrefab("BasicCleric", 6);
        var controls = new GameObject("ChallengeControls").AddComponent<Animator>();
        var challenge = new GameObject("ClericChallenge");
        // The challenge object is inactive while its component is added, so controlsAnim is set
        // before the component's Awake runs.
        challenge.SetActive(false);
        challenge.AddComponent<ClericChallenge>().controlsAnim = controls;
        challenge.SetActive(true);
        Frames(2);
        // Two frames after it is enabled the challenge has spawned 24 clerics. None stands in the
        // wall's band, and the controls are shown.
        Assert.Equal(24, Alive);
        Assert.All(gm.enemyListAlive, e => Assert.True(Mathf.Abs(e.transform.position.y) > 1f));   // none inside the wall
        Assert.Equal(1, controls.GetInteger("ActionNum"));

        // the button that opens it (again) from a menu
        var button = new GameObject("ChallengeButton").AddComponent<Button>();
        button.onClick.AddListener(button.gameObject.AddComponent<ClericChallengeButton>().LoadTestLevel);
        button.onClick.Invoke();
        // The button's handler switches scenes, which completes only on a later frame, so the test
        // runs frames until the active scene is TestChallenge.
        Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "TestChallenge", 600));
        NoErrors();
    }

    // =====================================================================================================
    // J43 props and traps

    GameObject PropPrefab(string name, float hp, bool byEnemy = false)
    {
        // A breakable prop with its own trigger box and a 0.8 wall child on the Wall layer. It has
        // per-floor base sprites, four sets of wreck pieces and one health drop.
        var go = Engine.NewPrefab(name);
        var prop = go.AddComponent<Prop>();
        prop.HP = hp;
        prop.canBeDestroyedByEnemy = byEnemy;
        prop.audioSource = go.AddComponent<AudioSource>();
        prop.myAnim = go.AddComponent<Animator>();
        prop.spriteRenderer = go.AddComponent<SpriteRenderer>();
        prop.boxCollider2D = go.AddComponent<BoxCollider2D>();
        prop.boxCollider2D.isTrigger = true;
        prop.wallCollider = Child(go, "WallCollider");
        prop.wallCollider.layer = LayerMask.NameToLayer("Wall");
        prop.wallCollider.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        Child(go, "Shadow");
        // Sprites base1 to base4, one per floor; on floor 2 props show base2.
        prop.levelBaseSprites = Enumerable.Range(1, 4).Select(i => new Sprite { name = "base" + i }).ToArray();
        // Wreck sets of 2, 3, 1 and 1 pieces. Floor 2 uses the second set, so breaking a prop
        // there adds three debris pieces.
        prop.wreckParticles = new[] { new Sprite(), new Sprite() };
        prop.wreckParticles2 = new[] { new Sprite(), new Sprite(), new Sprite() };
        prop.wreckParticles3 = new[] { new Sprite() };
        prop.wreckParticles4 = new[] { new Sprite() };
        prop.dropItems = new[] { Engine.NewPrefab("HealthDrop") };
        return go;
    }

    [Fact]
    public void PropsSpawnOnWalkableNodesBreakUnderPlayerHitsAndDropCoinsAndDebris()
    {
        Room(floor: 2);
        // With relic 46 at 100 the coin roll always succeeds, so one coin drops per prop broken.
        gm.runSettings.currentRelics.Add(46);                 // the coin chance relic, at a sure 100%
        gm.relicNormalValues[46] = 100;
        var table = PropPrefab("Table", 10);
        var spawner = new GameObject("SpawnProps").AddComponent<SpawnProps>();
        // Four props from 40 means numberOfProps works as nodes per prop, not a count of props.
        spawner.numberOfProps = 40;                           // 15 x 11 counted nodes / 40 = 4 props
        spawner.props = new[] { table };
        spawner.powerPack = PropPrefab("PowerPack", 10);
        spawner.spawnTraps = true;
        spawner.traps = new[] { Engine.NewPrefab("TrapPrefab") };
        Frames(3);
        Assert.Same(spawner, gm.spawnProps);
        var props = Object.FindObjectsOfType<Prop>();
        Assert.Equal(4, props.Length);
        // Exactly one trap is placed for the four props.
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("TrapPrefab("));   // a third of them
        // After placing traps the spawner removes the third graph, leaving a null slot at index 2.
        Assert.Null(AstarPath.active.data.graphs[2]);        // the trap graph is done with
        Assert.All(props, q => Assert.Equal("base2", q.spriteRenderer.sprite.name));

        var prop = props[0];
        // 4 damage takes the table from 10 to 6 HP and plays its hit state.
        Strike(prop.transform.position, 4);
        Assert.Equal(6, prop.HP);
        Assert.True(prop.myAnim.GetCurrentAnimatorStateInfo(0).IsName("prop01Hit"));
        // Id 20 marks damage that props ignore, so HP stays at 6.
        Strike(prop.transform.position, 4, ids: 20);          // damage that never hurts props
        Assert.Equal(6, prop.HP);

        int coins = Coins, debris = Object.FindObjectsOfType<PropDebris>().Length;
        // A ranged hit of 6 takes the last 6 HP. The prop hides its sprite, turns off its wall,
        // drops a coin, three debris and its health drop, and adds one to stat 12.
        Strike(prop.transform.position, 6, "PlayerProjectileRanged");
        Assert.False(prop.spriteRenderer.enabled);
        Assert.False(prop.wallCollider.activeSelf);
        Assert.Equal(coins + 1, Coins);
        Assert.Equal(debris + 3, Object.FindObjectsOfType<PropDebris>().Length);   // floor 2's three wreck pieces
        Assert.Equal(1, gm.saveLoad.allStatsCounter[12]);
        Assert.Contains(gm.collectableCloset.transform.Cast<Transform>(), t => t.name.StartsWith("HealthDrop"));
        Engine.Seconds(0.6f);
        // Unity's == reports a destroyed object as null. The prop is gone after 0.6 seconds,
        // leaving three.
        Assert.True(prop == null);
        Assert.Equal(3, Object.FindObjectsOfType<Prop>().Length);
        NoErrors();
    }

    /// <summary>A table prefab with its four chair prefabs (plain sprites) and three chair materials, copied to the spot.</summary>
    static void Table(Vector3 at, out Material[] materials)
    {
        // The chairs are set by reflection through PropTable's public fields chairTop, chairLeft,
        // chairRight and chairBottom, named from the side names.
        var prefab = Engine.NewPrefab("Table");
        var table = prefab.AddComponent<PropTable>();
        foreach (var side in new[] { "Top", "Left", "Right", "Bottom" })
        {
            var chair = Engine.NewPrefab("Chair" + side);
            chair.AddComponent<SpriteRenderer>().material = new Material { name = "ChairBase" };
            typeof(PropTable).GetField("chair" + side).SetValue(table, chair);
        }
        table.materials = materials = Enumerable.Range(0, 3).Select(i => new Material { name = "Wood" + i }).ToArray();
        // Only the copy acts; its start-up places chairs around it.
        Object.Instantiate(prefab, at, Quaternion.identity);
    }

    /// <summary>
    /// Chair copies within 1.5 units of the table belong to that table; the tables in this test are
    /// four units apart.
    /// </summary>
    static SpriteRenderer[] Chairs(Vector3 table) => Object.FindObjectsOfType<SpriteRenderer>()
        .Where(c => c.name.StartsWith("Chair") && Vector2.Distance(c.transform.position, table) < 1.5f).ToArray();

    [Fact]
    public void TableSetsChairsOnWalkableSidesSharingOneMaterialOnFloorOneOnly()
    {
        Room(floor: 1);
        // With seed 2 the right side's roll fails, so three chairs are placed.
        Random.seed = 2;                                      // the right side's 80% roll fails
        var open = new Vector3(0.5f, 0.5f, 0);
        Table(open, out var materials);
        Frames(1);
        var chairs = Chairs(open);
        Assert.Equal(new[] { "ChairBottom(Clone)", "ChairLeft(Clone)", "ChairTop(Clone)" }, chairs.Select(c => c.name).OrderBy(n => n));
        // The bottom chair sits one unit below the table at (0.5, 0.5).
        Assert.Contains(chairs, c => (Vector2)c.transform.position == new Vector2(0.5f, -0.5f));
        // On floor 1 every chair shares one of the table's three wood materials.
        Assert.Contains(materials, m => m == chairs[0].sharedMaterial);
        Assert.All(chairs, c => Assert.Same(chairs[0].sharedMaterial, c.sharedMaterial));

        // the same rolls on floor 2, the table's lower side taken by a crate on the graph's wall layer
        gm.runSettings.levelNumber = 2;
        // The crate sits exactly on the second table's bottom chair spot. It is on the Wall layer
        // so the rescan marks that node blocked.
        var crate = new GameObject("Crate") { layer = LayerMask.NameToLayer("Wall") };
        crate.transform.position = new Vector3(4.5f, -0.5f, 0);
        crate.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        AstarPath.active.Scan();
        // The same seed repeats the rolls, so the missing chairs come only from the blocked node
        // and the failed right roll.
        Random.seed = 2;
        var blocked = new Vector3(4.5f, 0.5f, 0);
        Table(blocked, out _);
        Frames(1);
        chairs = Chairs(blocked);
        Assert.Equal(new[] { "ChairLeft(Clone)", "ChairTop(Clone)" }, chairs.Select(c => c.name).OrderBy(n => n));
        // On floor 2 the chairs keep their own material.
        Assert.All(chairs, c => Assert.Equal("ChairBase", c.sharedMaterial.name));
        NoErrors();
    }

    [Fact]
    public void SpikeTrapFiresOnceUnderThePlayersFeetAndItsSpikesHurtThePlayerOnce()
    {
        Room();
        // A fixed seed for any rolls the trap makes.
        Random.seed = 7;
        var trapObject = new GameObject("SpikeTrap");
        trapObject.transform.position = new Vector3(4, -3, 0);
        trapObject.AddComponent<BoxCollider2D>().isTrigger = true;
        var trap = trapObject.AddComponent<Trap>();
        trap.spikePrepSound = new AudioClip { name = "prep" };
        trapObject.AddComponent<Animator>();
        // The spikes are an inactive child tagged EnemyProjectile, so they hurt the player only
        // once the test turns them on, as the animation would.
        var spikes = new GameObject("Spikes") { tag = "EnemyProjectile" };
        spikes.transform.SetParent(trapObject.transform, false);
        spikes.AddComponent<BoxCollider2D>().isTrigger = true;
        spikes.SetActive(false);
        Frames(1);
        int hp = gm.runSettings.playerHealthHolder;

        player.transform.position = new Vector3(4, -3, 0);
        Frames(2);
        // Stat 59 counts the trap firing once the player's colliders meet its trigger, but no
        // damage comes before the spikes are up.
        Assert.Equal(1, gm.saveLoad.allStatsCounter[59]);     // the spikes fired (their pulse is over by the frame's end)
        Assert.Equal(hp, gm.runSettings.playerHealthHolder);
        trap.TriggerSpikePrepSound();                         // animation events: the warning, then the spikes up
        // The spikes overlap the player, who still stands on the trap.
        spikes.SetActive(true);
        Frames(3);
        // Exactly one point of health is lost, and it stays that way over ten more frames of
        // overlap.
        Assert.Equal(hp - 1, gm.runSettings.playerHealthHolder);
        Frames(10);
        Assert.Equal(hp - 1, gm.runSettings.playerHealthHolder);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[59]);     // standing on it fires it no more
        NoErrors();
    }

    [Fact]
    public void RoomPickerTorchesWallTilesAndPropSpawnsDressTheRoomAndEnemiesSmashProps()
    {
        Room(floor: 3);
        // Three inactive layouts. The picker is built inactive so its rooms are set before its
        // component starts.
        var rooms = Enumerable.Range(0, 3).Select(i => new GameObject("Layout" + i)).ToArray();
        foreach (var r in rooms) r.SetActive(false);
        var picker = new GameObject("RoomPicker");
        picker.SetActive(false);
        picker.AddComponent<RoomPicker>().rooms = rooms;
        picker.SetActive(true);
        Frames(1);
        // One layout is turned on and the other two are destroyed, which Unity's == reports as
        // null.
        Assert.Single(rooms, r => r != null && r.activeSelf);
        Assert.Equal(2, rooms.Count(r => r == null));

        var wall = new GameObject("WallTile").AddComponent<WallTiles>();
        wall.spriteRenderer = wall.gameObject.AddComponent<SpriteRenderer>();
        // On floor 3 the wall tile shows wall3, the third of the four sprites.
        wall.wallSprites = Enumerable.Range(1, 4).Select(i => new Sprite { name = "wall" + i }).ToArray();
        var torch = new GameObject("Torch");
        torch.AddComponent<ParticleSystem>();
        var light = Child2(torch, "Light").AddComponent<Light>();
        var t = torch.AddComponent<Torch>();
        // Gradient i has red value i, so the asserted (2, 0, 0, 1) means the torch used gradient
        // 2.
        t.grad = Enumerable.Range(0, 3).Select(i => new Gradient { colorKeys = new[] { new GradientColorKey(new Color(i, 0, 0, 1), 0) } }).ToArray();
        t.setLight = 3;
        var spawn = new GameObject("PropSpawn").AddComponent<PropSpawn>();
        spawn.transform.position = new Vector3(2, 2, 0);
        spawn.props = new[] { PropPrefab("Barrel", 5, byEnemy: true) };
        Frames(2);
        Assert.Equal("wall3", wall.spriteRenderer.sprite.name);
        Assert.Equal(new Color(2, 0, 0, 1), light.color);
        // The prop spawn places its barrel at its own spot and then destroys itself.
        Assert.True(spawn == null);
        var barrel = Object.FindObjectsOfType<Prop>().Single();
        Assert.Equal(new Vector2(2, 2), (Vector2)barrel.transform.position);

        // an enemy walking into a breakable prop smashes it at once
        gm.frostWarrior = EnemyPrefab("FrostWarrior", 9);
        gm.SpawnEnemyFromCurrentFloor(1, barrel.transform.position + Vector3.right * 3);
        Frames(1);
        // The enemy is moved onto the barrel, and three frames later the breakable barrel is
        // smashed.
        gm.enemyListAlive[0].transform.position = barrel.transform.position;
        Frames(3);
        Assert.False(barrel.spriteRenderer.enabled);
        NoErrors();
    }

    /// <summary>
    /// Creates a named child kept at its parent's position, since false keeps local rather than
    /// world coordinates.
    /// </summary>
    static GameObject Child2(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
