// J44-J49: enemies spawn, move through the A* stand-in, attack, are hit by player projectiles' triggers, die and drop
// loot, through EnemyBase (and the older EnemyHealth-based enemies). Animation events are called where the clip would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Drives the game's enemies through their real spawn, move, attack, hit, death, loot and revive
/// code paths in a small built-up room. Room builds the scene: the game manager, pooler, sounds, A*
/// grids, camera and a small player, with `ground` as the point enemies chase. The prefab builders
/// make enemy, projectile and effect prefabs wired as the game's prefabs hold them. Tests spawn
/// through the floor spawner or instantiate directly, then advance frames and seconds. Strike and
/// Kill reach enemies only through PlayerDamage triggers, so hits take the same path as the
/// player's attacks.
/// </summary>
public class EnemyTests : EngineTest
{
    /// <summary>
    /// Shared by every helper and test and rebuilt by each Room call, so a test must call Room
    /// before anything that reads these.
    /// </summary>
    static GameManager gm;
    static GameObject playerObject;
    /// <summary>
    /// The player's child transform that enemies path to and aim at; AssertAimedAtPlayer measures
    /// directions against it, and the pitchfork test checks the thrower's target returns to it.
    /// </summary>
    static Transform ground;

    // ---- the room: game manager with its run parts, pooler, sounds, A* graphs and a small player ----

    internal static void Room(int floor = 1, bool twitchNames = false)
    {
        // DropPrefabs runs as the manager's setup callback, so the health and energy drop prefabs
        // are in place before any kill can drop loot.
        gm = NewGameManager(DropPrefabs);
        // Index 1 of this save array decides whether spawned enemies take a chat name; the first
        // test turns it on and then expects the joined viewer's name on the enemy.
        gm.saveLoad.twitchEnabledThings[1] = twitchNames;
        // An empty relic list, so relic-driven effects on hits and kills stay out of the numbers
        // the tests assert.
        gm.runSettings.currentRelics = new List<int>();
        gm.runSettings.levelNumber = floor;
        gm.runSettings.playerMaxLevel = 10;
        // Disabled at once, so only its registration runs and its Update never touches a bar that
        // is not built.
        new GameObject("LevelBar").AddComponent<PlayerLevelManager>().enabled = false;   // registers itself; its bar is not needed here
        gm.collectableCloset = new GameObject("CollectableCloset").AddComponent<CollectableCloset>();

        NewPooler();

        var sounds = new GameObject("GameSoundEffects");
        // Three AudioSource children are parented under the sound object before GameSoundEffects
        // is added, so the component finds them when it wakes.
        for (int i = 0; i < 3; i++) new GameObject("Source" + i).AddComponent<AudioSource>().transform.SetParent(sounds.transform);
        gm.soundEffetcs = sounds.AddComponent<GameSoundEffects>();

        var astar = new GameObject("A*").AddComponent<AstarPath>();
        // Three grid graphs, each 24 by 24 nodes of size 1 around the origin, scanned once here;
        // enemies spawned later path over them.
        for (int i = 0; i < 3; i++) ((GridGraph)astar.data.AddGraph(typeof(GridGraph))).SetDimensions(24, 24, 1);
        astar.Scan();

        var camera = new GameObject("Main Camera");
        camera.transform.SetParent(new GameObject("CameraHolder").transform);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>();
        camera.AddComponent<RipplePostProcessor>();
        new GameObject("Stairs").AddComponent<Stairs>().roomStairs = false;   // keeps the room's zombie list

        // Tagged "Player" so enemy and projectile code that looks the player up by tag finds it.
        playerObject = new GameObject("Player") { tag = "Player" };
        playerObject.AddComponent<PlayerAttack>().enabled = false;   // the aim point that enemies and effects read
        playerObject.AddComponent<PlayerHealth>().enabled = false;   // read by enemy projectiles and zombies on contact
        // A half-unit box around the origin: thrown pitchforks and enemy contact hit this
        // collider.
        playerObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        ground = new GameObject("PlayerGround").transform;
        ground.SetParent(playerObject.transform, false);
        // One frame lets the new components run Awake and Start before any test code spawns
        // enemies.
        Frames(1);
    }

    /// <summary>The prefabs that kills drop: the six health drops and the energy drop.</summary>
    internal static void DropPrefabs(GameManager g)
    {
        // Each name must be a public field on PowerUpManager; a missing one makes GetField return
        // null and the SetValue call throw.
        foreach (var f in new[] { "normalHealthDrop", "soulHealthDrop", "temporaryHealthDrop", "normal2xHealthDrop", "soul2xHealthDrop", "temporary2xHealthDrop" })
            typeof(PowerUpManager).GetField(f).SetValue(g.powerUpManager, Engine.NewPrefab(f));
        // The energy drop prefab that kills can leave behind.
        g.energyDrop = Engine.NewPrefab("EnergyDrop");
    }

    /// <summary>The pooler with the coin, XP orb, blood and puff prefabs it copies.</summary>
    internal static Pooler NewPooler()
    {
        // Its fields are private, so they are filled by reflection through SetPrivate; the pooler
        // copies these prefabs for coins, XP orbs, blood and puffs.
        var pooler = new GameObject("Pooler").AddComponent<Pooler>();
        SetPrivate(pooler, "coin", PooledCoin("Coin"));
        SetPrivate(pooler, "experience", PooledCoin("Experience"));
        var blood = Engine.NewPrefab("BloodSplatter");
        var spatter = blood.AddComponent<BloodSpatter>();
        blood.AddComponent<Rigidbody2D>(); blood.AddComponent<Animator>(); blood.AddComponent<SortingLayerControll>();
        spatter.spriteRenderer = blood.AddComponent<SpriteRenderer>();
        SetPrivate(pooler, "bloodSplater", spatter);
        SetPrivate(pooler, "smallPuff", Puff("SmallPuff"));
        // Five squirt puffs, named Squirt0 to Squirt4, fill the pooler's blood-squirt array.
        SetPrivate(pooler, "bloodSquirts", Enumerable.Range(0, 5).Select(i => Puff("Squirt" + i)).ToArray());
        return pooler;
    }

    /// <summary>
    /// A coin prefab that the pooler copies; the same builder makes the XP orb.
    /// </summary>
    static Coin PooledCoin(string name)
    {
        var go = Engine.NewPrefab(name);
        var coin = go.AddComponent<Coin>();
        coin.isPooledObject = true;
        // Only the prefab named "Experience" is an XP orb, which is how Coins and XpOrbs later
        // split what a kill dropped.
        coin.isXP = name == "Experience";
        SetPrivate(coin, "myAnim", go.AddComponent<Animator>());
        return coin;
    }

    /// <summary>
    /// A pooled two-sprite puff used for the small puff and each blood squirt.
    /// </summary>
    static SpriteChanger Puff(string name)
    {
        var go = Engine.NewPrefab(name);
        var puff = go.AddComponent<SpriteChanger>();
        puff.isPooled = true;
        puff.sprites = new[] { new Sprite(), new Sprite() };
        puff.spriteRenderer = go.AddComponent<SpriteRenderer>();
        return puff;
    }

    /// <summary>
    /// Looks the field up on the object's runtime type, public or not; a private field declared on
    /// a base class is not found this way, and a missing field makes SetValue throw on the null
    /// FieldInfo.
    /// </summary>
    internal static void SetPrivate(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    /// <summary>
    /// With no arguments it passes null so a parameterless method is invoked; a method name with
    /// several overloads makes GetMethod throw.
    /// </summary>
    internal static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args.Length == 0 ? null : args);

    /// <summary>
    /// With worldPositionStays false the child keeps its own local values, so it sits at the
    /// parent's origin unless moved.
    /// </summary>
    internal static GameObject Child(GameObject parent, string name)
    {
        var go = Engine.NewPrefab(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// Builds a slider with a Fill Area child holding a Fill image, the layout the enemy bar
    /// expects beneath HpBar.
    /// </summary>
    static Slider HpBar(GameObject owner)
    {
        var bar = Child(owner, "HpBar");
        var slider = bar.AddComponent<Slider>();
        Child(Child(bar, "Fill Area"), "Fill").AddComponent<Image>();
        return slider;
    }

    // ---- enemy prefabs as the prefab holds them ----

    /// <summary>An EnemyBase enemy prefab: its script, pathing, body, sprite, HP bar, shadow, status icons,
    /// chat name text, attack arrow and revive particles.</summary>
    internal static T EnemyPrefab<T>(string name, int typeId, float hp, float attackDistance = 2f) where T : EnemyBase
    {
        // Tagged "Enemy" like the game's enemies, so code that finds enemies by tag sees it.
        var go = Engine.NewPrefab(name);
        go.tag = "Enemy";
        var e = go.AddComponent<T>();
        e.enemyTypeID = typeId;
        e.maxHP = hp;
        e.attackDistance = attackDistance;
        // One second after death the enemy leaves the dying list for the dead list; the first test
        // waits 1.1 s before checking the dead list.
        e.deadListDelayTime = 1f;
        e.aiPath = go.AddComponent<AIPath>();
        e.aiPath.maxSpeed = 3f;
        e.aiPath.endReachedDistance = 0.5f;
        e.aiPath.canMove = e.aiPath.canSearch = false;   // StartDelay lets it go
        e.destinationSetter = go.AddComponent<AIDestinationSetter>();
        go.AddComponent<AudioSource>();
        e.myAnim = go.AddComponent<Animator>();
        e.body2D = go.AddComponent<Rigidbody2D>();
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.8f);
        e.sprite = go.AddComponent<SpriteRenderer>();
        // The three materials are named so tests can check which one the sprite shows, such as a
        // material name starting with "Flash" during a wind-up.
        e.sprite.material = new Material { name = "Base" };
        e.attackFlashMaterial = new Material { name = "Flash" };
        e.materialSolidWhite = new Material { name = "White" };
        e.deathShadow = Child(go, "Shadow");
        e.slider = HpBar(go);
        e.twitchNameText = Child(go, "TwitchName").AddComponent<TextMeshProUGUI>();
        // Three status icons, all hidden at start; the burn test reads index 2 as the burning
        // icon.
        e.statusEffectIcons = Enumerable.Range(0, 3).Select(i => Child(go, "Status" + i)).ToArray();
        foreach (var icon in e.statusEffectIcons) icon.SetActive(false);
        e.attackDirectionArrow = Child(go, "Arrow").AddComponent<SpriteRenderer>();
        e.reviveParticles = Child(go, "ReviveParticles").AddComponent<ParticleSystem>();
        e.bodyHitSounds = new[] { new AudioClip { name = "hit" } };
        e.deathSounds = new[] { new AudioClip { name = "death" } };
        return e;
    }

    /// <summary>An enemy of the older kind: its script with an EnemyHealth and the parts its fields name.</summary>
    static T OldEnemyPrefab<T>(string name) where T : MonoBehaviour
    {
        // Older enemies keep health on EnemyHealth, so the script and its health sit side by side
        // on one object.
        var go = Engine.NewPrefab(name);
        go.tag = "Enemy";
        var script = go.AddComponent<T>();
        var health = go.AddComponent<EnemyHealth>();
        health.slider = HpBar(go);
        var ai = go.AddComponent<AIPath>();
        ai.maxSpeed = 3f;
        ai.endReachedDistance = 0.5f;
        // Parts keyed by their exact type; the loop below hands each one to any public field of
        // that same type on the script.
        var parts = new Dictionary<Type, object>
        {
            [typeof(EnemyHealth)] = health, [typeof(AIPath)] = ai, [typeof(AIDestinationSetter)] = go.AddComponent<AIDestinationSetter>(),
            [typeof(AudioSource)] = go.AddComponent<AudioSource>(), [typeof(Animator)] = go.AddComponent<Animator>(),
            [typeof(Rigidbody2D)] = go.AddComponent<Rigidbody2D>(), [typeof(SpriteRenderer)] = go.AddComponent<SpriteRenderer>(),
            [typeof(ParticleSystem)] = Child(go, "ReviveParticles").AddComponent<ParticleSystem>(),
        };
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.8f);
        ((SpriteRenderer)parts[typeof(SpriteRenderer)]).material = new Material { name = "Base" };
        // Walks the script's public instance fields: a field whose type is a key gets that part,
        // Material and AudioClip fields get new objects named after the field, and any other field
        // is left for the test to set. Two fields of one part type get the same part.
        foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
            if (parts.TryGetValue(f.FieldType, out var part)) f.SetValue(script, part);
            else if (f.FieldType == typeof(Material)) f.SetValue(script, new Material { name = f.Name });
            else if (f.FieldType == typeof(AudioClip)) f.SetValue(script, new AudioClip { name = f.Name });
        return script;
    }

    internal static GameObject Marker(string name) => Engine.NewPrefab(name);

    /// <summary>A flying thing with a body and a trigger (arrows, bullets, cards).</summary>
    internal static GameObject Shot(string name)
    {
        var go = Engine.NewPrefab(name);
        go.AddComponent<Rigidbody2D>();
        // Set as a trigger, so a flying shot reports contacts without bouncing off what it meets.
        go.AddComponent<CircleCollider2D>().radius = 0.1f;
        go.GetComponent<CircleCollider2D>().isTrigger = true;
        return go;
    }

    internal static GameObject Effect(string name) => Engine.NewPrefab(name);

    /// <summary>A thrown pitchfork: a body that collides, and a child pickup that its thrower walks onto.</summary>
    static GameObject PitchforkPrefab()
    {
        var go = Engine.NewPrefab("Pitchforks");
        var fork = go.AddComponent<Pitchforks>();
        fork.body2D = go.AddComponent<Rigidbody2D>();
        fork.myAnim = go.AddComponent<Animator>();
        fork.explosionPrefab = Effect("PitchforkHit");
        // The fork's own collider is solid, so it strikes the player's box rather than passing
        // through.
        go.AddComponent<CircleCollider2D>().radius = 0.1f;
        go.AddComponent<ProjectileRotation>();
        var pickup = Child(go, "Pickup");
        // The pickup child is a trigger tagged EnemyCollectable; the thrower regains its weapon by
        // walking onto it.
        pickup.tag = "EnemyCollectable";
        var c = pickup.AddComponent<CircleCollider2D>();
        c.isTrigger = true;
        c.radius = 0.2f;
        return go;
    }

    /// <summary>
    /// An ice crystal prefab with separate normal and hit sprite renderers on children and a
    /// 0.8-unit box.
    /// </summary>
    internal static GameObject IceCrystalPrefab()
    {
        var go = Engine.NewPrefab("IceCrystal");
        var crystal = go.AddComponent<IceCrystal>();
        crystal.myAnim = go.AddComponent<Animator>();
        crystal.sprite = Child(go, "Sprite").AddComponent<SpriteRenderer>();
        crystal.hitSprite = Child(go, "HitSprite").AddComponent<SpriteRenderer>();
        crystal.baseSprite = new[] { new Sprite() };
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        return go;
    }

    /// <summary>
    /// An empty child placed at a local offset from its owner, such as a hand or bow point that
    /// projectiles leave from.
    /// </summary>
    internal static Transform Point(Component owner, string name, Vector3 local)
    {
        var t = Child(owner.gameObject, name).transform;
        t.localPosition = local;
        return t;
    }

    /// <summary>
    /// A tagged box collider with no body, placed in world space.
    /// </summary>
    internal static GameObject Wall(Vector3 at, Vector2 size)
    {
        var wall = new GameObject("Wall") { tag = "Wall" };
        wall.transform.position = at;
        wall.AddComponent<BoxCollider2D>().size = size;
        return wall;
    }

    // ---- the player's part ----

    /// <summary>A player attack's hitbox (tagged, with PlayerDamage, under the weapon that swings it) laid over the
    /// target for two frames, so the fixed step raises the trigger, then taken away.</summary>
    internal static void Strike(Component target, float damage, params int[] damageIds) =>
        Strike(target.transform.position, damage, "PlayerProjectile", false, damageIds);

    /// <summary>The same hitbox laid over a point; carried: the player's (kinematic) body carries the weapon, for targets
    /// without a body of their own.</summary>
    internal static void Strike(Vector3 at, float damage, string tag, bool carried, params int[] damageIds)
    {
        // The weapon parent stands one unit left of the hitbox, so whatever reads the hit through
        // the weapon gets a source to the left of the target.
        var weapon = new GameObject("PlayerWeapon");
        // Trigger events need a Rigidbody2D on one of the two colliders; carrying the hitbox on a
        // kinematic body covers targets without a body of their own.
        if (carried) weapon.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        weapon.transform.position = at + Vector3.left;
        var hitbox = new GameObject("Hitbox") { tag = tag };
        hitbox.transform.SetParent(weapon.transform);
        hitbox.transform.position = at;
        hitbox.AddComponent<BoxCollider2D>().isTrigger = true;
        var pd = hitbox.AddComponent<PlayerDamage>();
        pd.damage = damage;
        // With no ids given the hit carries damage id 1, which the burn test treats as a plain hit
        // beside fire id 10 and freeze id 13.
        pd.damageID = damageIds.Length > 0 ? damageIds.ToList() : new List<int> { 1 };
        // Three frames let the fixed step raise the trigger before the weapon is removed.
        Frames(3);
        // Removed immediately so the same frame can place another strike without two hitboxes
        // overlapping.
        Object.DestroyImmediate(weapon);
    }

    /// <summary>
    /// Throws unless exactly one active component of that type exists.
    /// </summary>
    static T Spawned<T>() where T : Component => Object.FindObjectsOfType<T>().Single();
    /// <summary>
    /// Prefix match, so "PitchforkHit" also counts "PitchforkHit(Clone)"; inactive objects are not
    /// found.
    /// </summary>
    internal static int Count(string namePart) => Object.FindObjectsOfType<GameObject>().Count(g => g.name.StartsWith(namePart));

    /// <summary>The floor's spawner call, then one frame for the copy's Start.</summary>
    internal static T Spawn<T>(int idOnFloor, Vector3 at) where T : Component
    {
        // Calls the same spawner the floor uses with the floor's enemy id, so which prefab appears
        // depends on runSettings.levelNumber.
        gm.SpawnEnemyFromCurrentFloor(idOnFloor, at);
        Frames(1);
        // Returns the last match and throws if the id produced no enemy of type T.
        return Object.FindObjectsOfType<T>().Last();
    }

    internal static void AssertAimedAtPlayer(Vector2 velocity, Vector3 from, float speed)
    {
        Assert.InRange(velocity.magnitude, speed * 0.95f, speed * 1.001f);   // the aim also spans the small z offsets
        // A dot product above 0.98 keeps the shot within about 11.5 degrees of the line from the
        // shooter to the player's ground point.
        Assert.True(Vector2.Dot(velocity.normalized, ((Vector2)(ground.position - from)).normalized) > 0.98f);
    }

    internal static void Kill(EnemyBase e)
    {
        // Hitting for 50 over the current health makes the blow lethal whatever the enemy has
        // left.
        Strike(e, e.currentHP + 50);
        Engine.Seconds(0.3f);
        Assert.False(e.isAlive);
        // After 0.3 s the animator's ActionNum must read 10, the value each EnemyBase death here
        // is checked against.
        Assert.Equal(10, e.myAnim.GetInteger("ActionNum"));
    }
    /// <summary>
    /// Loot on the ground split by isXP: plain coins versus experience orbs.
    /// </summary>
    internal static int Coins => Object.FindObjectsOfType<Coin>().Count(c => !c.isXP);
    internal static int XpOrbs => Object.FindObjectsOfType<Coin>().Count(c => c.isXP);

    // =====================================================================================================
    // J44 enemy core

    [Fact]
    public void SpawnedEnemyChasesIsHitDiesAndIsCountedQueuedAndLooted()
    {
        // Chat names are switched on, so the joined viewer's name is handed to the next spawned
        // enemy.
        Room(floor: 1, twitchNames: true);
        gm.shovelPeasant = EnemyPrefab<ShovelEnemy>("ShovelPeasant", 1, 30).gameObject;
        gm.twitch.JoinEnemies("viewer_one");

        // The floor-one spawner with id 1 gives the shovel peasant at x = 6, six units right of
        // the player.
        gm.SpawnEnemyFromCurrentFloor(1, new Vector3(6, 0, 0));
        Frames(1);
        var enemy = Spawned<ShovelEnemy>();
        Assert.Equal(1, gm.peasantCount);
        Assert.Contains(enemy, gm.enemyListAlive);
        Assert.Equal("viewer_one", enemy.twitchNameText.text);
        Assert.Contains("viewer_one", gm.twitch.userNamesForEnemiesCurrentlyAlive);

        // At 1.9 s the start delay still holds it, so it has not moved from x = 6.
        Engine.Seconds(1.9f);
        Assert.Equal(6f, enemy.transform.position.x, 2);
        Engine.Seconds(0.6f);   // the start delay over, it walks toward the player
        // Up to 0.6 s at maxSpeed 3 covers at most 1.8 units, so x can fall no lower than about
        // 4.2.
        Assert.InRange(enemy.transform.position.x, 4f, 5.5f);
        Assert.Equal(1, enemy.myAnim.GetInteger("ActionNum"));

        // 30 - 12 leaves 18, and the second strike of 20 exceeds that and kills it.
        Strike(enemy, 12);
        Assert.Equal(18, enemy.currentHP);
        Assert.True(enemy.isAlive);
        Strike(enemy, 20);
        Engine.Seconds(0.3f);
        Assert.False(enemy.isAlive);
        Assert.Equal(10, enemy.myAnim.GetInteger("ActionNum"));
        Assert.Equal(0, gm.peasantCount);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[3]);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[0]);
        Assert.Equal(1, gm.runSettings.enemiesKilledThisRound);
        // The kill drops between one and three XP orbs.
        Assert.InRange(XpOrbs, 1, 3);
        // On death the viewer's name returns to the pool of names for later enemies.
        Assert.Contains("viewer_one", gm.twitch.userNamesForEnemies);
        Assert.DoesNotContain(enemy, gm.enemyListAlive);
        Assert.Contains(enemy, gm.enemyListIsDying);
        // The one-second dead-list delay has passed, so it has moved from the dying list to the
        // dead list.
        Engine.Seconds(1.1f);
        Assert.Contains(enemy, gm.enemyListDead);

        // a prefab scaled below one keeps its base health and can still be hurt
        gm.shovelPeasant.GetComponent<ShovelEnemy>().scaleSize = 0.9f;
        // The prefab is changed after the first spawn, so only this new copy is built at scale
        // 0.9.
        var small = Spawn<ShovelEnemy>(1, new Vector3(6, 0, 0));
        Assert.Equal(30, small.maxHP);
        Strike(small, 12);
        Assert.Equal(18, small.currentHP);
        NoErrors();
    }

    /// <summary>
    /// Burning speeds the enemy and ticks over time; a freeze hit keeps a stunned enemy stopped; a
    /// zero hit does nothing; a revived enemy can burn again.
    /// </summary>
    [Fact]
    public void BurnTicksThroughHitsAndFreezeHoldsTheStaggeredEnemy()
    {
        Room(floor: 1);
        gm.shovelPeasant = EnemyPrefab<ShovelEnemy>("ShovelPeasant", 1, 100).gameObject;
        // Three enemies at 100 HP, placed apart so one enemy's strikes do not reach another.
        var burning = Spawn<ShovelEnemy>(1, new Vector3(6, 4, 0));
        var frozen = Spawn<ShovelEnemy>(1, new Vector3(-6, 4, 0));
        var plain = Spawn<ShovelEnemy>(1, new Vector3(6, -4, 0));
        // 2.1 s lets each start delay end so all three are moving.
        Engine.Seconds(2.1f);
        float speed = burning.aiPath.maxSpeed;

        Strike(burning, 5, 10);                                // flamethrower: 5 now and a 3.5 s burn of 10 a second
        Assert.True(burning.isBurning);
        Assert.True(burning.statusEffectIcons[2].activeSelf);
        Assert.Equal(speed * 1.5f, burning.aiPath.maxSpeed, 3);
        // 100 less the 5 hit and a first burn tick of 10 gives 85.
        Assert.Equal(85, burning.currentHP);
        Engine.Seconds(4f);
        // Four ticks of 10 make 40 burn damage in all, so 100 - 5 - 40 = 55.
        Assert.Equal(55, burning.currentHP);                   // four ticks
        Assert.False(burning.isBurning);
        Assert.False(burning.statusEffectIcons[2].activeSelf);
        Assert.Equal(speed, burning.aiPath.maxSpeed, 3);

        Strike(frozen, 10, 1, 13);                             // a freezing hit keeps it still through the whole stun
        Strike(plain, 10, 1);
        Engine.Seconds(0.3f);
        // The plain enemy moves again 0.3 s after its hit while the one hit with id 13 stays
        // stopped.
        Assert.True(plain.aiPath.canMove);
        Assert.False(frozen.aiPath.canMove);
        Assert.True(frozen.isMidAttack);

        Strike(plain, 0);                                      // a hit with no damage is ignored
        // Still 90: 100 less the earlier 10, the zero-damage strike took nothing.
        Assert.Equal(90, plain.currentHP);

        // killed while burning and revived, it burns again on the next fire hit
        Engine.Seconds(1f);
        Strike(plain, 5, 10);
        Kill(plain);
        plain.Revive();
        // Revive brings it back over up to 600 frames.
        Assert.True(Engine.RunUntil(() => plain.isAlive, 600));
        Strike(plain, 5, 10);
        Assert.True(plain.statusEffectIcons[2].activeSelf);
        Engine.Seconds(4f);
        // Revived at full HP, the same fire hit and burn take it again from 100 to 55.
        Assert.Equal(55, plain.currentHP);
        Assert.False(plain.isBurning);
        NoErrors();
    }

    // =====================================================================================================
    // J45 floor 1

    [Fact]
    public void FloorOneEnemiesSpawnAttackAndDie()
    {
        Room(floor: 1);
        // Three floor-one prefabs on the spawner ids 1, 3 and 2; the pitchfork guy's 4-unit attack
        // range lets it throw from further off.
        gm.shovelPeasant = EnemyPrefab<ShovelEnemy>("ShovelPeasant", 1, 30).gameObject;
        var smith = EnemyPrefab<BlackSmithEnemy>("BlackSmith", 3, 60);
        smith.groundSlamExplosion = Effect("GroundSlam");
        gm.blackSmith = smith.gameObject;
        var forks = EnemyPrefab<PitchforksEnemy>("PitchforksGuy", 2, 40, attackDistance: 4);
        forks.hasWeapon = true;
        forks.pitchForksPrefab = PitchforkPrefab();
        forks.projectileSpawnPosition = Point(forks, "Hand", new Vector3(0.6f, 0, 0));
        gm.pitchforksGuy = forks.gameObject;

        // the peasant winds up with a flash and lunges at the spot the arrow settled on
        var shovel = Spawn<ShovelEnemy>(1, new Vector3(1.5f, 0, 0));
        // Spawned 1.5 units away, inside its 2-unit attack distance, so it reaches the wind-up
        // state within 300 frames.
        Assert.True(Engine.RunUntil(() => shovel.myAnim.GetInteger("ActionNum") == 2, 300));
        Assert.StartsWith("Flash", shovel.sprite.material.name);
        shovel.StopDirectionArrowRotationAndSetFinalTarget(1);     // animation event
        Engine.Seconds(0.45f);
        // The lunge heads toward the player on its left at over 9 units per second.
        Assert.True(shovel.body2D.velocity.x < -9f);
        Kill(shovel);
        Assert.Equal(0, gm.peasantCount);

        // the blacksmith slams; the clip places the explosion in front of it and shakes the camera
        var blacksmith = Spawn<BlackSmithEnemy>(3, new Vector3(1.5f, 0, 0));
        Assert.True(Engine.RunUntil(() => blacksmith.myAnim.GetInteger("ActionNum") == 4, 300));
        // A negative x scale turns it to face the player on its left, which is why the explosion
        // lands one unit to its left.
        Assert.Equal(-1f, blacksmith.transform.localScale.x);
        blacksmith.SpawnExplosion();
        Assert.Equal(blacksmith.transform.position.x - 1, Object.FindObjectsOfType<GameObject>().Single(g => g.name == "GroundSlam(Clone)").transform.position.x, 2);
        blacksmith.CancelAttackAnimNumber();
        Kill(blacksmith);
        Assert.Equal(0, gm.blacksmithCount);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[5]);

        // the pitchfork guy throws its fork at the player, walks to where it fell, picks it up and is back after the player
        var thrower = Spawn<PitchforksEnemy>(2, new Vector3(2.5f, 0, 0));
        // Spawned at 2.5, inside the 4-unit attack distance, so it reaches the throw state.
        Assert.True(Engine.RunUntil(() => thrower.myAnim.GetInteger("ActionNum") == 2, 400));
        Call(thrower, "StartAttack");                            // animation event: the throw
        Assert.False(thrower.hasWeapon);
        var fork = thrower.pitchforks;
        // The fork flies at speed 9 toward the player's ground point.
        AssertAimedAtPlayer(fork.GetComponent<Rigidbody2D>().velocity, thrower.transform.position, 9);
        // The fork turns kinematic once it hits the player's box and drops; one hit effect is left
        // behind.
        Assert.True(Engine.RunUntil(() => fork.GetComponent<Rigidbody2D>().isKinematic, 120));   // it struck the player and dropped
        Assert.Equal(1, Count("PitchforkHit"));
        // Walking onto the fork's pickup gives the weapon back and destroys the fork, so the fork
        // reference then tests false.
        Assert.True(Engine.RunUntil(() => thrower.hasWeapon, 600));
        Assert.False(fork);
        Assert.Same(ground, thrower.destinationSetter.target);
        Kill(thrower);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[4]);

        // the older pitchfork enemy: EnemyHealth keeps its bar and alive flag
        var oldPrefab = OldEnemyPrefab<PitchforksGuy>("OldPitchforks");
        oldPrefab.pitchForksPrefab = PitchforkPrefab();
        oldPrefab.projectileSpawnPosition = Point(oldPrefab, "Hand", new Vector3(0.6f, 0, 0));
        // Instantiated directly rather than through the spawner.
        var old = Object.Instantiate(oldPrefab.gameObject, new Vector3(3f, 2f, 0), Quaternion.identity).GetComponent<PitchforksGuy>();
        Assert.True(Engine.RunUntil(() => old.myAnim.GetInteger("ActionNum") == 2, 400));
        // The older enemy's bar is set up with 60 as its maximum.
        Assert.Equal(60, old.health.slider.maxValue);
        Call(old, "ExecuteAttack");                              // animation event: the throw
        Assert.NotNull(old.pitchforks);
        // The thrown fork moves left toward the player faster than 5 units per second.
        Assert.True(old.pitchforks.GetComponent<Rigidbody2D>().velocity.x < -5f);
        int kills = gm.saveLoad.allStatsCounter[0];
        // 70 is more than the bar's 60, so this strike kills it.
        Strike(old, 70);
        Engine.Seconds(0.3f);
        Assert.False(old.health.isAlive);
        // The older death leaves ActionNum at 4 rather than EnemyBase's 10.
        Assert.Equal(4, old.myAnim.GetInteger("ActionNum"));
        Assert.Equal(kills + 1, gm.saveLoad.allStatsCounter[0]);
        Assert.Equal(1f, Time.timeScale);                        // the kill's hit-stop has ended
        NoErrors();
    }

    // =====================================================================================================
    // J46 floor 2

    [Fact]
    public void FloorTwoEnemiesSpawnAttackDieAndAreRevived()
    {
        // Floor two, so the same spawner ids now give the floor-two enemies.
        Room(floor: 2);
        // A 30-unit attack distance keeps the archer in range from wherever it stands.
        var archerPrefab = EnemyPrefab<ArcherEnemy>("HolyArcher", 7, 40, attackDistance: 30);
        archerPrefab.enemyType = EnemyBase.EnemyType.Ranged;
        archerPrefab.randomPosition = Marker("ArcherSpot");
        archerPrefab.arrowPrefab = Shot("Arrow");
        archerPrefab.arrowSpawnPosition = Point(archerPrefab, "Bow", new Vector3(0, 0.5f, 0));
        gm.holyArcher = archerPrefab.gameObject;
        var clericPrefab = EnemyPrefab<ClericEnemy>("Cleric", 4, 50);
        clericPrefab.enemyType = EnemyBase.EnemyType.Caster;
        clericPrefab.randomPosition = Marker("ClericSpot");
        clericPrefab.orbitalStrike = Effect("OrbitalStrike");
        var beam = Child(clericPrefab.gameObject, "Beam");
        clericPrefab.reviveBeam = beam.AddComponent<ParticleSystem>();
        clericPrefab.particleSeek = beam.AddComponent<ParticleSeek>();
        gm.basicCleric = clericPrefab.gameObject;

        // the archer stops, flashes (PreAttackFlash now runs) and the clip looses one arrow at the player
        var archer = Spawn<ArcherEnemy>(2, new Vector3(3f, 0, 0));
        // A ranged enemy paths to its random spot instead of the player.
        Assert.Same(archer.randomPosition.transform, archer.destinationSetter.target);
        Assert.True(Engine.RunUntil(() => archer.myAnim.GetInteger("ActionNum") == 2, 400));
        Assert.True(archer.isFlashing);
        Assert.StartsWith("Flash", archer.sprite.material.name);
        archer.StartCoroutine("ExecuteAttackIEnum");             // animation event
        var arrow = Object.FindObjectsOfType<Rigidbody2D>().Single(b => b.name == "Arrow(Clone)");
        // The arrow flies at speed 10 toward the player's ground point.
        AssertAimedAtPlayer(arrow.velocity, archer.transform.position, 10);
        Kill(archer);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[9]);
        Engine.Seconds(1.1f);
        Assert.Contains(archer, gm.enemyListDead);
        // Kept so the revive below can be checked to take this kill back off the round's count.
        int killedThisRound = gm.runSettings.enemiesKilledThisRound;

        // the cleric's revive roll: it beams at the dead archer and brings it back
        var cleric = Spawn<ClericEnemy>(4, new Vector3(-3f, 0, 0));
        // The prefab's death hook is added by hand here; the kill below then checks the beam is
        // switched off.
        cleric.customDeathFunction.AddListener(cleric.CustomDeath);   // the prefab's death hook
        // attackNumber is set to 0 before the cleric picks an action; the test then expects it to
        // revive the dead archer.
        SetPrivate(cleric, "attackNumber", 0);
        Assert.True(Engine.RunUntil(() => archer.isBeingRevived, 600));
        Assert.True(cleric.reviveBeam.emission.enabled);
        Assert.Same(archer.transform, cleric.particleSeek.target);
        // a beam particle that reaches the archer stops there and keeps the on-target lifetime
        var seek = cleric.particleSeek;
        seek.reactOnTargetReached = seek.stopParticleOnTarget = true;
        seek.destroyDistance = 0.5f;
        seek.remainingParticleLifetimeOnTarget = 0.2f;
        // Particle positions are in the beam's local space, so the archer's world position is
        // turned into that space; the particle starts on the target.
        var particle = new ParticleSystem.Particle { position = seek.transform.InverseTransformPoint(archer.transform.position), startLifetime = 3, remainingLifetime = 1 };
        cleric.reviveBeam.SetParticles(new[] { particle }, 1);
        Frames(1);
        var particles = new ParticleSystem.Particle[1];
        cleric.reviveBeam.GetParticles(particles);
        // Once on target the particle stops dead and its remaining lifetime is cut from 1 to the
        // 0.2 set above.
        Assert.Equal((Vector3.zero, 0.2f), (particles[0].velocity, particles[0].remainingLifetime));
        Assert.True(Engine.RunUntil(() => archer.isAlive, 600));
        Assert.Equal(archer.maxHP, archer.currentHP);
        Assert.DoesNotContain(archer, gm.enemyListDead);
        Assert.Contains(archer, gm.enemyListAlive);
        // The revive takes the archer's kill back off the round's count.
        Assert.Equal(killedThisRound - 1, gm.runSettings.enemiesKilledThisRound);
        cleric.FinishCast();                                       // animation event ends the cast
        Assert.False(cleric.isMidAttack);
        Kill(cleric);
        Assert.False(cleric.reviveBeam.emission.enabled);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[6]);

        // the older floor-two enemies on EnemyHealth
        var knightPrefab = OldEnemyPrefab<BasicKnight>("Knight");
        knightPrefab.randomPosition = Marker("KnightSpot");
        knightPrefab.enemyTypeID = 5;
        var knight = Object.Instantiate(knightPrefab.gameObject, new Vector3(1f, 0, 0), Quaternion.identity).GetComponent<BasicKnight>();
        // Spawned one unit away, so it starts its attack within 120 frames.
        Assert.True(Engine.RunUntil(() => knight.isMidAttack, 120));
        Engine.Seconds(0.45f);
        Assert.True(knight.GetComponent<Rigidbody2D>().velocity.x < -5f);   // the dash
        Strike(knight, 130);
        Engine.Seconds(0.3f);
        Assert.False(knight.GetComponent<EnemyHealth>().isAlive);
        // The older knight's death leaves ActionNum at 3.
        Assert.Equal(3, knight.GetComponent<Animator>().GetInteger("ActionNum"));

        var axePrefab = OldEnemyPrefab<HeavyAxe>("HeavyAxe");
        axePrefab.groundSlamExplosion = Effect("AxeSlam");
        var axe = Object.Instantiate(axePrefab.gameObject, new Vector3(0.6f, 0, 0), Quaternion.identity).GetComponent<HeavyAxe>();
        // At 0.6 units the axe reaches its slam state within 400 frames.
        Assert.True(Engine.RunUntil(() => axe.myAnim.GetInteger("ActionNum") == 4, 400));
        axe.SpawnExplosion();                                      // animation event
        Assert.Equal(1, Count("AxeSlam"));
        int before = gm.runSettings.enemiesKilledThisRound;
        Strike(axe, 250);
        Engine.Seconds(0.3f);
        var axeHealth = axe.GetComponent<EnemyHealth>();
        Assert.False(axeHealth.isAlive);
        Assert.Equal(before + 1, gm.runSettings.enemiesKilledThisRound);
        axe.Revive();
        // Revive takes the kill back off the round's count before the enemy is up again.
        Assert.Equal(before, gm.runSettings.enemiesKilledThisRound);
        Assert.True(Engine.RunUntil(() => axeHealth.isAlive, 400));
        // Once alive again its health reads 240.
        Assert.Equal(240, axe.currentHealth);

        var oldClericPrefab = OldEnemyPrefab<Cleric>("OldCleric");
        oldClericPrefab.randomPosition = Marker("OldClericSpot");
        oldClericPrefab.reviveBeam = Child(oldClericPrefab.gameObject, "Beam").AddComponent<ParticleSystem>();
        var oldCleric = Object.Instantiate(oldClericPrefab.gameObject, new Vector3(-2f, 3f, 0), Quaternion.identity).GetComponent<Cleric>();
        // Enemies killed earlier in this test are still dead, so it starts a cast and stops
        // moving.
        Assert.True(Engine.RunUntil(() => oldCleric.isMidAttack, 400));    // a dead enemy lies in the queue: it starts its cast
        Assert.False(oldCleric.aiPath.canMove);
        Strike(oldCleric, 170);
        Engine.Seconds(0.3f);
        Assert.False(oldCleric.health.isAlive);
        // The older cleric's death leaves ActionNum at 4.
        Assert.Equal(4, oldCleric.myAnim.GetInteger("ActionNum"));
        NoErrors();
    }
}
