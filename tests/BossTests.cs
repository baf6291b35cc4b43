// J50-J53 the four boss rooms: each room is built as its scene holds it, started where the scene starts it
// (GM_Boss*.StartBoss), the boss attacks through its coroutines (animation events called where the animation would),
// takes hits from player projectiles through its trigger colliders, and its defeat runs BossDefeated.
using System.Linq;
using System.Reflection;
using Pathfinding;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The room helpers below fill the shared fields, and each test reads them. Every test calls Room
/// first, so no state carries from one test to the next. Boss 4's helpers also set room4,
/// endCredits and indicator.
/// </summary>
public class BossTests : EngineTest
{
    GameManager gm;
    GameObject player;
    CameraController cam;
    Stairs stairs;
    CollectableCloset closet;
    Animator controls;

    // ---------- the room that every boss scene holds ----------

    /// <summary>The boss scene's common objects: the GameManager with its reward parts, pathfinding (two graphs, as
    /// StartGame removes the second), the player, camera, controls panel, stairs and the pickups' closet.</summary>
    void Room(string scene, int tutorialNum = 6)
    {
        // Resets the engine to the named scene before any object is made, so the room starts with
        // nothing from an earlier test.
        Engine.Reset(DataFolder, scene);
        gm = NewGameManager();
        // Tutorial step 6 is the default; the Boss 4 tests pass 4 and 5 to get the
        // opening-cutscene fight and the final scene instead of the regular fight.
        gm.saveLoad.tutorialNum = tutorialNum;
        // Sets the player's level cap to 10 in the run settings used by the XP bar's
        // PlayerLevelManager.
        gm.runSettings.playerMaxLevel = 10;
        gm.targetIndicator = Prefab("TargetIndicator", typeof(Animator));
        // The indicator prefab carries a DestroyDelay, so the Boss 2 test can find an indicator
        // under each chain piece with GetComponentInChildren<DestroyDelay>.
        gm.targetIndicator.AddComponent<DestroyDelay>().destroyTimeDelay = 2;

        var pm = gm.powerUpManager;
        // All six health drop kinds share one HealthDrop prefab, so the closet's child count in
        // AssertRewards counts drops of any kind alike.
        pm.normalHealthDrop = pm.normal2xHealthDrop = pm.soulHealthDrop = pm.soul2xHealthDrop = pm.temporaryHealthDrop = pm.temporary2xHealthDrop = Prefab("HealthDrop");
        gm.powerUpManager = pm;

        var sounds = new GameObject("SoundEffects");
        // The sound effects object gets one child AudioSource before GameSoundEffects is added.
        new GameObject("Source").AddComponent<AudioSource>().transform.SetParent(sounds.transform);
        gm.soundEffetcs = sounds.AddComponent<GameSoundEffects>();

        var xp = new GameObject("XpBar").AddComponent<PlayerLevelManager>();
        xp.xpBar = new GameObject("XpSlider").AddComponent<Slider>();
        xp.levelText = new GameObject("LevelText").AddComponent<TMPro.TextMeshProUGUI>();
        xp.fill = new GameObject("Fill").AddComponent<Image>();

        // Both prefabs get an Animator and a Coin. The coin and experience fields are set by
        // reflection through SetField, which also reaches non-public fields.
        var pooler = new GameObject("Pooler").AddComponent<Pooler>();
        SetField(pooler, "coin", Prefab("Coin", typeof(Animator)).AddComponent<Coin>());
        SetField(pooler, "experience", Prefab("Experience", typeof(Animator)).AddComponent<Coin>());
        // Marks both pooled coin prefabs as pooled and sets which one is XP, the flag Coins(xp)
        // filters on. It also sets each one's myAnim field, found by reflection, to its own
        // Animator.
        foreach (var c in new[] { "coin", "experience" }) { var coin = (Coin)GetField(pooler, c); coin.isPooledObject = true; coin.isXP = c == "experience"; SetField(coin, "myAnim", coin.GetComponent<Animator>()); }

        var astar = new GameObject("A*").AddComponent<AstarPath>();
        // Builds two grid graphs, 18 and 20 nodes wide, both 14 high with node size 1. Each
        // graph's collision mask is the Obstacles layer, so colliders on that layer mark nodes
        // unwalkable.
        foreach (var size in new[] { 18, 20 })
        {
            var graph = (GridGraph)astar.data.AddGraph(typeof(GridGraph));
            graph.SetDimensions(size, 14, 1);
            graph.collision.mask = LayerMask.GetMask("Obstacles");
        }
        // Scans once, after both graphs are added, so nodes exist before the cleric test asks
        // GetNearest for a walkable node.
        astar.Scan();

        player = new GameObject("Player") { tag = "Player" };
        var body = player.AddComponent<Rigidbody2D>();
        // A kinematic body keeps physics from moving the player while the tests place it by
        // setting transform.position. The body still lets its collider take part in trigger
        // contacts.
        body.bodyType = RigidbodyType2D.Kinematic;
        player.AddComponent<CircleCollider2D>().radius = 0.3f;
        var playerAnim = player.AddComponent<Animator>();
        new GameObject("CoinMagnet").transform.SetParent(player.transform);
        new GameObject("AttackWaveSliderFill").AddComponent<RectTransform>();
        new GameObject("AttackWaveText").AddComponent<Text>();
        // The objects named AttackWaveSliderFill and AttackWaveText are made before PlayerMovement
        // and PlayerAttack are added.
        player.AddComponent<PlayerMovement>();
        var attack = player.AddComponent<PlayerAttack>();
        attack.myAnim = playerAnim;
        attack.body2D = body;
        // Starts with movement locked. The tests assert canMove turns true once a boss intro ends,
        // so this is the value the intro must change.
        attack.canMove = false;
        // The player starts at (0, -5). The Boss 4 final-scene test expects it moved to (0, -2),
        // so any other start would hide that move.
        player.transform.position = new Vector3(0, -5, 0);
        // With worldPositionStays false the ground child keeps a zero local position and sits
        // exactly on the player.
        new GameObject("PlayerGround").transform.SetParent(player.transform, false);
        gm.playerHealth = player.AddComponent<PlayerHealth>();
        gm.playerHealth.enabled = false;                          // the hearts UI is not part of these rooms

        // The MainCamera tag lets Camera.main find this camera. The tests read cam.target to see
        // whether the camera follows the boss's fight target or the player.
        cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().gameObject.AddComponent<CameraController>();
        cam.inGameUICamera = cam.GetComponent<Camera>();
        cam.transform.SetParent(new GameObject("CameraRig").transform);
        // The controls panel is a bare Animator. The Boss 1 test reads its ActionNum after the
        // intro.
        controls = new GameObject("Controls").AddComponent<Animator>();
        var stairsObject = new GameObject("Stairs");
        stairsObject.AddComponent<Animator>();
        stairs = stairsObject.AddComponent<Stairs>();
        // Both stairs flags start false. AssertRewards expects the stairs still closed after a
        // defeat.
        stairs.randomStartingLocation = false;
        stairs.roomStairs = false;
        // The closet is where the defeat's health drops end up: AssertRewards counts its children
        // and expects 2.
        closet = new GameObject("CollectableCloset").AddComponent<CollectableCloset>();
    }

    /// <summary>The room's boss health bar: the GM_Boss* component on its object with the bar's animator, slider and text.</summary>
    static T BossController<T>(out Animator bar, out Slider slider, out Text text) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        go.AddComponent<AudioSource>();
        // One animator is passed for both progressBar and progressBarAnim below, so either field
        // name gets the same bar.
        bar = new GameObject("ProgressBar").AddComponent<Animator>();
        slider = new GameObject("ProgressBarHandle").AddComponent<Slider>();
        text = new GameObject("ProgressText").AddComponent<Text>();
        var c = go.AddComponent<T>();
        // Type.GetField(name) without binding flags finds only public fields. A name the GM_Boss*
        // type does not declare publicly is skipped instead of throwing. The four room controllers
        // need not declare the same set of fields.
        foreach (var (name, value) in new (string, object)[] { ("progressBar", bar), ("progressBarAnim", bar), ("progressBarHandle", slider), ("progressText", text) })
            if (c.GetType().GetField(name) != null) SetField(c, name, value);
        return c;
    }

    /// <summary>The boss object: a kinematic body with the trigger that player projectiles hit, its animator, sprite,
    /// EnemyHealth (1000 HP) and sound, and the intro's camera target.</summary>
    static GameObject BossObject(string name, out Animator anim, out SpriteRenderer sprite)
    {
        var boss = new GameObject(name);
        // Bosses start at (0, 3); IceKnight moves its boss up to y 5.5.
        boss.transform.position = new Vector3(0, 3, 0);
        boss.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        anim = boss.AddComponent<Animator>();
        sprite = boss.AddComponent<SpriteRenderer>();
        sprite.material = new Material { name = "Base" };
        // 1000 HP is the value the room tests expect as the bar's slider maximum. The hit
        // arithmetic starts from it too: 1000 - 400 = 600.
        boss.AddComponent<EnemyHealth>().maxHP = 1000;
        boss.AddComponent<AudioSource>();
        return boss;
    }

    /// <summary>
    /// Makes a prefab through the engine and adds each listed component type; with no types given
    /// it is a bare prefab.
    /// </summary>
    static GameObject Prefab(string name, params System.Type[] components)
    {
        var p = Engine.NewPrefab(name);
        foreach (var t in components) p.AddComponent(t);
        return p;
    }

    /// <summary>A moving projectile prefab (the boss's fireballs and bullets).</summary>
    static GameObject Bullet(string name) => Prefab(name, typeof(Rigidbody2D));

    /// <summary>A player projectile (the sword swing or energy wave) placed on the target: a trigger with a body, so the
    /// next fixed step raises OnTriggerEnter2D on both; removed again after the hit.</summary>
    static void Hit(Vector3 at, float damage, string tag = "PlayerProjectile")
    {
        // The tag defaults to PlayerProjectile; the damage value rides on the PlayerDamage
        // component.
        var shot = new GameObject("PlayerSwing") { tag = tag };
        shot.transform.position = at;
        shot.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        shot.AddComponent<BoxCollider2D>().isTrigger = true;
        shot.AddComponent<PlayerDamage>().damage = damage;
        // Two frames let a fixed physics step run, so the trigger contact with whatever collider
        // sits at the spot is raised before the shot goes.
        Frames(2);
        Object.Destroy(shot);
        // Object.Destroy takes effect at the end of the frame. These two more frames let the
        // removal finish before the caller asserts, so the same shot cannot touch the target
        // again.
        Frames(2);
    }

    static void SetField(object o, string name, object value) => Field(o, name).SetValue(o, value);
    static object GetField(object o, string name) => Field(o, name).GetValue(o);
    /// <summary>
    /// Walks from the runtime type up through its base types. A private field declared on a base
    /// class is not returned when asking the derived type. A name found nowhere throws
    /// MissingFieldException with the runtime type's name, so a renamed field fails the test at
    /// once.
    /// </summary>
    static FieldInfo Field(object o, string name)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) return f;
        }
        throw new System.MissingFieldException(o.GetType().Name, name);
    }

    /// <summary>
    /// Counts active Transforms whose name starts with the prefix, clones included ("Gem(Clone)").
    /// "Gem" does not match "FakeGem", and "Bullet" does not match "PillarBullet".
    /// </summary>
    static int Count(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith(name));
    /// <summary>
    /// Coins are summed by worth but XP orbs by count. The 21 in AssertRewards is total coin value,
    /// not the number of coin objects.
    /// </summary>
    static int Coins(bool xp) => Object.FindObjectsOfType<Coin>().Where(c => c.isXP == xp).Sum(c => xp ? 1 : c.worth);

    /// <summary>What every defeat shows: the level moves on, 21 coins and 20 XP orbs, two health drops, the boss
    /// stat counted, the camera back on the player and the locked gem dropped (a fresh save has every gem locked).</summary>
    void AssertRewards(GameObject boss, int levelBefore)
    {
        // A destroyed GameObject converts to false through Unity's overloaded bool, so this checks
        // the boss object is gone.
        Assert.False(boss);
        Assert.Equal(levelBefore + 1, gm.runSettings.levelNumber);
        Assert.Equal(21, Coins(false));
        Assert.Equal(20, Coins(true));
        Assert.Equal(2, closet.transform.childCount);
        // Stat slot 10 of the save's counters is expected to reach exactly 1 after a single
        // defeat.
        Assert.Equal(1, gm.saveLoad.allStatsCounter[10]);
        Assert.Same(player, cam.target);
        // Counts by name prefix, so exactly one object named Gem must exist and a fake gem is not
        // counted here.
        Assert.Equal(1, Count("Gem"));
        Assert.False(stairs.isOpened);
    }

    /// <summary>The finishing blow: the boss falls to 0 health, the room's bar closes and the defeat's rewards show.</summary>
    void Defeat(MonoBehaviour boss, Animator bar)
    {
        // Reads the level before the blow, since the level number is expected to move on during
        // the defeat.
        int level = gm.runSettings.levelNumber;
        // 5000 is more than any health left from 1000. The assert below shows health stops at 0
        // instead of going negative.
        Hit(boss.transform.position, 5000);
        Assert.Equal(0, (float)GetField(boss, "health"));
        // Four seconds covers the death sequence before the bar's ActionNum is expected back at 0
        // and the rewards are checked.
        Engine.Seconds(4);
        Assert.Equal(0, bar.GetInteger("ActionNum"));
        AssertRewards(boss.gameObject, level);
    }

    // ---------- J50 Boss 1 ----------

    Boss1ScareCrow ScareCrow(out Animator anim)
    {
        var go = BossObject("Boss1ScareCrow", out anim, out var sprite);
        var boss = go.AddComponent<Boss1ScareCrow>();
        boss.myAnim = anim;
        boss.body2D = go.GetComponent<Rigidbody2D>();
        boss.sprite = sprite;
        boss.audioSource = go.GetComponent<AudioSource>();
        // The trigger capsule is the damage collider player shots hit; the separate solid circle
        // added below is what bounces off walls.
        var capsule = go.AddComponent<CapsuleCollider2D>();
        capsule.isTrigger = true;
        capsule.size = new Vector2(1.5f, 2.5f);
        boss.damageCollider = capsule;
        // Children 0-3: the two hand torches, then the two sprites that the death hides.
        boss.particleSystem1 = Child(go, "Torch1").AddComponent<ParticleSystem>();
        boss.particleSystem2 = Child(go, "Torch2").AddComponent<ParticleSystem>();
        Child(go, "Shadow").AddComponent<SpriteRenderer>();
        Child(go, "Glow").AddComponent<SpriteRenderer>();
        // Places the torches one unit to each side of the boss.
        boss.particleSystem1.transform.localPosition = Vector3.left;
        boss.particleSystem2.transform.localPosition = Vector3.right;
        boss.body2D.bodyType = RigidbodyType2D.Dynamic;           // she rolls against the room's walls
        // A non-trigger circle gives the dynamic body a solid shape, so the wall built mid-roll in
        // the test can turn her back.
        go.AddComponent<CircleCollider2D>().radius = 0.8f;
        // ScareCrowBounce gets the same body and a link back to the boss.
        boss.scareCrowBounce = go.AddComponent<ScareCrowBounce>();
        boss.scareCrowBounce.body2D = boss.body2D;
        boss.scareCrowBounce.boss = boss;
        boss.materialSolidWhite = new Material { name = "White" };
        boss.materialPhaseTwo = new Material { name = "PhaseTwo" };
        boss.progressBarAnim = new GameObject("BossBar").AddComponent<Animator>();
        boss.newCamTarget = new GameObject("FightCamTarget");
        boss.projectile = Bullet("Fireball");
        boss.projectileBlue = Bullet("FireballBlue");
        boss.explosionPrefab = Prefab("Explosion");
        boss.phaseChangeExplosion = Prefab("PhaseExplosion");
        boss.gemPrefab = Prefab("Gem");
        // The zombie prefab has everything its pathfinding needs (AIPath, destination setter,
        // body, animator). Its trigger collider is what Hit's player shots touch.
        var zombie = Prefab("Zombie", typeof(Animator), typeof(Rigidbody2D), typeof(AIPath), typeof(AIDestinationSetter));
        zombie.AddComponent<CircleCollider2D>().isTrigger = true;
        var z = zombie.AddComponent<EnemyZombie>();
        z.myAnim = zombie.GetComponent<Animator>();
        z.aiPath = zombie.GetComponent<AIPath>();
        z.destinationSetter = zombie.GetComponent<AIDestinationSetter>();
        z.body2D = zombie.GetComponent<Rigidbody2D>();
        boss.zombiePrefab = zombie;
        return boss;
    }

    /// <summary>
    /// SetParent with worldPositionStays false puts the new child at its parent's position; callers
    /// set localPosition afterwards where a part must sit elsewhere.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        var c = new GameObject(name);
        c.transform.SetParent(parent.transform, false);
        return c;
    }

    [Fact]
    public void Boss1ZombiesRollExhaustionAndDefeatRewards()
    {
        Room("GM_Boss1");
        var boss = ScareCrow(out var anim);
        var room = BossController<GM_Boss>(out var bar, out var slider, out var text);
        room.boss = boss;
        room.newWaveSound = new AudioClip { name = "NewWave" };
        // Two frames let the room's startup read the boss's 1000 HP into the slider before it is
        // checked.
        Frames(2);
        Assert.Equal(1000, slider.maxValue);

        room.StartBoss();
        // 8.7 seconds covers the intro. By then the camera is on the fight target, the player can
        // move, the controls panel shows 1 and the boss is in action 3.
        Engine.Seconds(8.7f);
        Assert.True(boss.GetComponent<EnemyHealth>().isAlive);
        Assert.Same(boss.newCamTarget, cam.target);
        Assert.True(player.GetComponent<PlayerAttack>().canMove);
        Assert.Equal(1, controls.GetInteger("ActionNum"));
        Assert.Equal(3, anim.GetInteger("ActionNum"));

        boss.SpawnZombiesCall();                                  // the summon animation's event
        Engine.Seconds(1.5f);
        var zombies = Object.FindObjectsOfType<EnemyZombie>();
        Assert.Equal(10, zombies.Length);                         // 10 at full health
        // Every spawned zombie holds a reference back to this boss.
        Assert.All(zombies, z => Assert.Same(boss, z.scareCrowBoss));

        Engine.RunUntil(() => anim.GetInteger("ActionNum") == 2); // a basic attack throws a fireball at the player
        // Calls the projectile spawn that the basic attack's animation event would call; exactly
        // one Fireball body must exist afterwards.
        boss.SpawnAttackProjectile(1);
        var fireball = Object.FindObjectsOfType<Rigidbody2D>().Single(r => r.name.StartsWith("Fireball"));
        // Checks speed 10 to three decimal places, and below that the velocity has a positive dot
        // product with the direction to the player, so it heads toward the player.
        Assert.Equal(10, fireball.velocity.magnitude, 3);
        Assert.True(Vector2.Dot(fireball.velocity, (Vector2)(player.transform.position - fireball.transform.position)) > 0);

        foreach (var z in zombies) Hit(z.transform.position, 10);  // zombies die to any player projectile
        Engine.Seconds(2.5f);
        // After every zombie is hit, the boss's zombie count is 0 and its animator switches to
        // action 4, the roll.
        Assert.Equal(0, boss.zombieCount);
        Assert.Equal(4, anim.GetInteger("ActionNum"));

        boss.StartRollingAttack();                                // the roll animation's event
        Frames(2);
        Assert.True(boss.isRolling);
        Assert.True(boss.body2D.velocity.y < -9.9f);             // rolling down at the player
        // A wall 20 wide, 2 below the rolling boss, lies in her path. The wait below must see her
        // vertical velocity turn positive within 60.
        EnemyTests.Wall(boss.transform.position + Vector3.down * 2, new Vector2(20, 1));
        Assert.True(Engine.RunUntil(() => boss.body2D.velocity.y > 0, 60));
        Assert.Equal(10, boss.body2D.velocity.magnitude, 3);      // off the wall, back up at the roll's speed
        Assert.True(boss.body2D.velocity.y > 9.9f);
        float before = boss.health;                               // (a zombie shot next to her may have hit her)
        Hit(boss.transform.position, 300);
        Assert.Equal(before, boss.health);                        // no damage while rolling
        // The jump's event is called mid-roll.
        boss.JumpAttackMidRoll();
        // The minus one discounts the basic attack's fireball still in the room, so 24 fireballs
        // come from the jump alone.
        Assert.Equal(24, Object.FindObjectsOfType<Rigidbody2D>().Count(r => r.name.StartsWith("Fireball")) - 1);

        // Once the roll ends, 0.6 seconds brings the exhausted pose, where the bar's animator
        // shows 1 and hits count again.
        Engine.RunUntil(() => !boss.isRolling);
        Engine.Seconds(0.6f);
        Assert.Equal(1, boss.progressBarAnim.GetInteger("ActionNum"));   // exhausted
        Hit(boss.transform.position, 300);
        Assert.Equal(before - 300, boss.health);
        Engine.Seconds(2);
        // After two seconds the text shows the new health as a plain number: from 1000 a 300 hit
        // shows "700".
        Assert.Equal((before - 300).ToString(), text.text);

        int level = gm.runSettings.levelNumber;
        Hit(boss.transform.position, 5000);
        Assert.Equal(0, boss.health);
        Assert.Equal(level + 1, gm.runSettings.levelNumber);       // BossDefeated runs as the death starts
        Assert.Equal(0, bar.GetInteger("ActionNum"));
        // Waits five seconds, one more than Defeat, before checking the rewards.
        Engine.Seconds(5);
        AssertRewards(boss.gameObject, level);
    }
    // ---------- J51 Boss 2 ----------

    Boss2 Chained(out Animator anim)
    {
        var go = BossObject("Boss2", out anim, out var sprite);
        go.SetActive(false);                                      // the scene's fields are in place before Awake
        var boss = go.AddComponent<Boss2>();
        boss.myAnim = anim;
        boss.sprite = sprite;
        boss.audioSource = go.GetComponent<AudioSource>();
        boss.damageCollider = go.AddComponent<BoxCollider2D>();
        boss.damageCollider.isTrigger = true;
        boss.damageCollider.size = new Vector2(2, 2);
        boss.materialSolidWhite = new Material { name = "White" };
        boss.progressBarAnim = new GameObject("BossBar").AddComponent<Animator>();
        boss.newCamTarget = new GameObject("FightCamTarget");
        boss.explosionPrefab = Prefab("Explosion");
        boss.gemPrefab = Prefab("Gem");
        // A chain piece has a trigger collider, an AudioSource handed to its Boss2ChainPiece, and
        // a child PowerUp prefab.
        var piece = Prefab("ChainPiece", typeof(AudioSource));
        piece.AddComponent<CircleCollider2D>().isTrigger = true;
        var powerUp = Engine.NewPrefab("PowerUp");
        powerUp.transform.SetParent(piece.transform);
        piece.AddComponent<Boss2ChainPiece>().audioSource = piece.GetComponent<AudioSource>();
        boss.chainPiecePrefab = piece;
        // Activating the object now runs Awake with every field above already assigned.
        go.SetActive(true);
        return boss;
    }

    [Fact]
    public void Boss2ChainPiecesPulledToTheBossOpenItToHitsAndItsDefeatEndsTheRoom()
    {
        Room("GM_Boss2");
        var boss = Chained(out var anim);
        var room = BossController<GM_Boss2>(out var bar, out var slider, out var text);
        room.boss = boss;
        player.transform.position = new Vector3(0, -9, 0);        // by the door, off the floor where pieces fall
        Frames(2);
        Assert.Equal(1000, slider.maxValue);

        room.StartBoss();
        // 5.5 seconds covers the intro. Afterwards the bar's animator shows 2 and exactly three
        // chain pieces are in the room.
        Engine.Seconds(5.5f);
        Assert.True(boss.GetComponent<EnemyHealth>().isAlive);
        Assert.True(player.GetComponent<PlayerAttack>().canMove);
        Assert.Equal(2, bar.GetInteger("ActionNum"));
        var pieces = Object.FindObjectsOfType<Boss2ChainPiece>();
        Assert.Equal(3, pieces.Length);
        Hit(boss.transform.position, 300);
        Assert.Equal(1000, boss.health);                          // not chained yet: hits don't count

        Engine.Seconds(4);                                        // each piece gets its target indicator
        Assert.All(pieces, p => Assert.NotNull(p.GetComponentInChildren<DestroyDelay>()));
        // The player is moved onto each piece in turn and held there for two frames, so a fixed
        // step raises the trigger contact that picks it up.
        foreach (var p in pieces)
        {
            player.transform.position = p.transform.position;     // the player walks over the piece
            Frames(2);
        }
        player.transform.position = new Vector3(0, -9, 0);
        // The wait has a limit of 600. Once the boss's animator reaches -2, no chain piece is left
        // and the bar shows 1, the open state.
        Engine.RunUntil(() => anim.GetInteger("ActionNum") == -2, 600);
        Assert.Empty(Object.FindObjectsOfType<Boss2ChainPiece>());
        Assert.Equal(1, boss.progressBarAnim.GetInteger("ActionNum"));

        Hit(boss.transform.position, 400);
        // 1000 - 400 = 600: a hit while chained counts in full.
        Assert.Equal(600, boss.health);
        Defeat(boss, bar);
    }

    [Fact]
    public void Boss2WindowEndsAfterFiveSecondsAndRelic227CapsTheDamageOfAWindow()
    {
        Room("GM_Boss2");
        Random.seed = 11;                                         // the pieces' landing spots: none under the player
        gm.runSettings.currentRelics.Add(227);                    // a window takes at most 25% of max health
        // With the relic's value 25 and max health 1000, one window can take at most 250.
        gm.relicNormalValues[227] = 25;
        var boss = Chained(out var anim);
        BossController<GM_Boss2>(out _, out _, out _).boss = boss;
        Frames(2);
        // Starts the boss directly instead of through the room controller.
        boss.StartBoss();
        boss.StartBoss();                                         // a second start during the intro
        Engine.Seconds(5.5f);
        // Collects the three pieces by calling the collection directly instead of walking the
        // player over them.
        for (int i = 0; i < 3; i++) boss.ChainPieceCollected();
        Frames(1);
        Hit(boss.transform.position, 600);
        // The 600 hit is capped at 250, so 1000 - 250 = 750.
        Assert.Equal(750, boss.health);
        Hit(boss.transform.position, 100);
        // The window already took its full 250, so a further 100 does nothing.
        Assert.Equal(750, boss.health);                           // the window is spent

        Engine.Seconds(2.5f);                                     // a new wave of 3 pieces comes (the first wave's lie unpicked)
        Assert.Equal(6, Object.FindObjectsOfType<Boss2ChainPiece>().Length);
        for (int i = 0; i < 3; i++) boss.ChainPieceCollected();
        Engine.Seconds(5.2f);                                     // unhit, the window closes after 5 seconds
        // The boss's animator is back at 0 after the window closes, and a hit then leaves 750
        // unchanged.
        Assert.Equal(0, anim.GetInteger("ActionNum"));
        Hit(boss.transform.position, 100);
        Assert.Equal(750, boss.health);
    }

    [Fact]
    public void Boss2ClericWalksToItsSpotBeamsAtTheBossAndDiesToAHit()
    {
        Room("GM_Boss2");
        Object.DestroyImmediate(Object.FindObjectOfType<Pooler>().gameObject);   // the pooler with the kill's blood
        // Clears the static pooler reference along with its object before EnemyTests.NewPooler
        // builds the replacement.
        Pooler.instance = null;
        EnemyTests.NewPooler();
        var boss = Chained(out _);
        var prefab = EnemyTests.EnemyPrefab<ClericBoss2>("ClericBoss2", 100, 60);
        prefab.aiPath.canMove = prefab.aiPath.canSearch = true;   // no start delay: it sets off at once
        // The cleric's randomPosition is a marker prefab; the asserts below expect a "(Clone)" of
        // it as the walk target.
        prefab.randomPosition = EnemyTests.Marker("ClericSpot");
        var beam = EnemyTests.Child(prefab.gameObject, "Beam");
        prefab.reviveBeam = beam.AddComponent<ParticleSystem>();
        var em = prefab.reviveBeam.emission;
        em.enabled = false;                                       // the beam is off until the cast
        prefab.particleSeek = beam.AddComponent<ParticleSeek>();
        // The cleric starts at (-6, 0), well left of the boss at (0, 3).
        var cleric = Object.Instantiate(prefab.gameObject, new Vector3(-6, 0, 0), Quaternion.identity).GetComponent<ClericBoss2>();
        cleric.customDeathFunction.AddListener(cleric.CustomDeath);   // the prefab's death hook
        Frames(1);

        var spot = cleric.randomPosition.transform;               // a marker copied onto a random walkable node
        Assert.Same(spot, cleric.destinationSetter.target);
        Assert.Equal("ClericSpot(Clone)", spot.name);
        // The copied marker must sit on a walkable node of the scanned graph, so the path to it
        // can be found.
        Assert.True(AstarPath.active.GetNearest(spot.position).node.Walkable);
        float far = Vector2.Distance(cleric.transform.position, spot.position);
        Engine.Seconds(1.3f);
        // After 1.3 seconds the cleric must be more than one unit closer to its spot than at the
        // start, and its beam still off.
        Assert.True(Vector2.Distance(cleric.transform.position, spot.position) < far - 1);
        Assert.False(cleric.reviveBeam.emission.enabled);

        Engine.Seconds(0.4f);                                     // after 1.5 s it stops and beams at the boss
        Assert.Equal(2, cleric.myAnim.GetInteger("ActionNum"));
        Assert.False(cleric.aiPath.canMove);
        Assert.True(cleric.reviveBeam.emission.enabled);
        // The beam's particle seek targets the boss's transform.
        Assert.Same(boss.transform, cleric.particleSeek.target);
        // The cleric faces the boss by the sign of its x scale: positive when it stands left of
        // the boss, negative otherwise.
        Assert.Equal(cleric.transform.position.x < boss.transform.position.x, cleric.transform.localScale.x > 0);
        Engine.Seconds(2);
        Assert.True(cleric.reviveBeam.emission.enabled);          // it holds the beam while alive

        EnemyTests.Kill(cleric);
        // Killing the cleric turns the beam off and removes it from the manager's list of living
        // enemies.
        Assert.False(cleric.reviveBeam.emission.enabled);
        Assert.DoesNotContain(cleric, gm.enemyListAlive);
        NoErrors();
    }

    // ---------- J53 Boss 4 ----------

    GM_Boss4 room4;
    /// <summary>
    /// Shared by Pinballer, Boss4ToVulnerable and the Boss 4 tests. The indicator object is
    /// expected destroyed once the ball returns, and endCredits destroyed in the cutscene fight.
    /// </summary>
    GameObject endCredits, indicator;

    Boss4 Pinballer(out Animator anim)
    {
        var go = BossObject("Boss4", out anim, out var sprite);
        // The boss's own trigger box is always on. The separate DamageCollider child below starts
        // inactive.
        var body = go.AddComponent<BoxCollider2D>();
        body.isTrigger = true;
        body.size = new Vector2(2, 2);
        // Inactive while Boss4 is added, so its Awake runs only at the SetActive(true) below,
        // after every field is set.
        go.SetActive(false);
        var boss = go.AddComponent<Boss4>();
        boss.myAnim = anim;
        boss.sprite = sprite;
        boss.audioSource = go.GetComponent<AudioSource>();
        boss.damageCollider = Child(go, "DamageCollider");        // the vulnerable pose's animation turns it on
        boss.damageCollider.AddComponent<BoxCollider2D>().isTrigger = true;
        boss.damageCollider.SetActive(false);
        boss.materialSolidWhite = new Material { name = "White" };
        boss.materialPhaseTwo = new Material { name = "PhaseTwo" };
        boss.progressBarAnim = new GameObject("BossBar").AddComponent<Animator>();
        boss.newCamTarget = new GameObject("FightCamTarget");
        // Two pillars at x = -4 and x = 4, from i * 8 - 4 for i 0 and 1. Each has an animator,
        // sprite and its own bullet prefab.
        boss.pinballPillars = Enumerable.Range(0, 2).Select(i =>
        {
            var pillar = new GameObject("PinBallPillar" + i).AddComponent<PinballPillar>();
            pillar.myAnim = pillar.gameObject.AddComponent<Animator>();
            pillar.sprite = pillar.gameObject.AddComponent<SpriteRenderer>();
            pillar.bulletPrefab = Bullet("PillarBullet");
            pillar.transform.position = new Vector3(i * 8 - 4, 0, 0);
            return pillar;
        }).ToArray();
        // The pinball prefab has a trigger circle and a PinBall wired to its animator and body.
        var ball = Prefab("PinBall", typeof(Animator), typeof(Rigidbody2D));
        var ballCollider = ball.AddComponent<CircleCollider2D>();
        ballCollider.isTrigger = true;
        ballCollider.radius = 0.3f;
        var pin = ball.AddComponent<PinBall>();
        pin.myAnim = ball.GetComponent<Animator>();
        pin.body2D = ball.GetComponent<Rigidbody2D>();
        // The ball carries a child with the Collectable tag and its own trigger circle.
        var collect = Engine.NewPrefab("Collectable");
        collect.tag = "Collectable";
        var collectCollider = collect.AddComponent<CircleCollider2D>();
        collectCollider.isTrigger = true;
        collectCollider.radius = 0.3f;
        collect.transform.SetParent(ball.transform);
        boss.ballPrefab = ball;
        boss.bulletPrefab = Bullet("Bullet");
        boss.pinballSpawnPosition = Child(go, "PinballSpawn");
        boss.pinballSpawnPosition.transform.localPosition = Vector3.up * 1.5f;     // over its head: the ball flies away from the player
        boss.bombSpawnPosition = Child(go, "BombSpawn");
        boss.groundSlamSpawnPosition = Child(go, "SlamSpawn");
        boss.randomPosition = Prefab("WalkTarget");
        boss.groundSlamPrefab = Prefab("GroundSlam");
        boss.explosionPrefab = Prefab("Explosion");
        boss.gemPrefab = Prefab("Gem");
        boss.gemPrefabFake = Prefab("FakeGem");
        // One empty array is shared by all five cannon fields, so this fight has no cannons to
        // fire.
        boss.cannonsAll = boss.cannonsTop = boss.cannonsBot = boss.cannonsLeft = boss.cannonsRight = new FireballTrap[0];
        indicator = new GameObject("PinballIndicator");
        // The indicator holds an arrow child and the boss object.
        var ind = indicator.AddComponent<boss4pinballIndicator>();
        ind.arrow = Child(indicator, "Arrow");
        ind.boss = go;
        boss.firstPinballIndicator = indicator;
        go.SetActive(true);

        // Builds the room controller only after the boss exists. Its boss, playerAttack and
        // gemPrefab are set through the reflection helper, which also reaches non-public fields.
        room4 = BossController<GM_Boss4>(out _, out _, out _);
        SetField(room4, "boss", boss);
        SetField(room4, "playerAttack", player.GetComponent<PlayerAttack>());
        SetField(room4, "gemPrefab", boss.gemPrefab);
        endCredits = new GameObject("EndCredits");
        // The credits start inactive. The tests read activeSelf to see whether the defeat or the
        // final scene turned them on.
        endCredits.SetActive(false);
        room4.endCredits = endCredits;
        return boss;
    }

    /// <summary>Boss 4 from the start of the fight to its vulnerable pose: the cannon phase, the pinball volley (the
    /// throw animation's event), and the player sending the ball back into the boss while it stands to throw a bomb.</summary>
    void Boss4ToVulnerable(Boss4 boss, Animator anim)
    {
        room4.StartBoss();
        // Waits for action 4, with a limit of 3000, and fails if the boss never reaches the
        // pinball throw.
        Assert.True(Engine.RunUntil(() => anim.GetInteger("ActionNum") == 4, 3000));
        boss.ShootPinballs();
        var ball = Object.FindObjectOfType<PinBall>();
        Assert.Same(boss.gameObject, ball.bossObject);
        // The ball knows its boss and leaves at speed 7.
        Assert.Equal(7, ball.body2D.velocity.magnitude, 3);
        Assert.True(Engine.RunUntil(() => anim.GetInteger("ActionNum") == 5, 3000));   // stands to throw a bomb
        boss.ThrowBomb();
        // Counts objects named with the Bullet prefix, the boss's bomb bullets and not the
        // pillars' PillarBullet, and expects 36.
        Assert.Equal(36, Count("Bullet"));
        // At this point the indicator tracks the ball.
        Assert.Same(ball.gameObject, indicator.GetComponent<boss4pinballIndicator>().bullet);
        // The ball is stopped 2.5 below the boss, and the player stands 1.5 below the ball. The
        // strike from the player's side must send it up into the boss.
        ball.transform.position = boss.transform.position + Vector3.down * 2.5f;
        ball.body2D.velocity = Vector2.zero;
        player.transform.position = ball.transform.position + Vector3.down * 1.5f;
        Hit(ball.transform.position, 10);                         // the player strikes it back at the boss
        // The boss must reach action -10, the vulnerable pose, within 120. By then the returned
        // ball and its indicator are destroyed.
        Assert.True(Engine.RunUntil(() => anim.GetInteger("ActionNum") == -10, 120));
        Assert.False(ball);
        Assert.False(indicator);
        Frames(2);                                                // the pillars close one a physics step
        Assert.All(boss.pinballPillars, p => Assert.Equal(0, p.myAnim.GetInteger("ActionNum")));
        // Turns the damage collider on as the vulnerable pose's animation would, so the following
        // hits can land.
        boss.damageCollider.SetActive(true);
    }

    [Fact]
    public void Boss4PinballReturnedOpensItAndItsDefeatShowsTheEndCredits()
    {
        Room("GM_Boss4");
        var boss = Pinballer(out var anim);
        Frames(2);
        Boss4ToVulnerable(boss, anim);
        // In the vulnerable pose the bar's animator shows 1.
        Assert.Equal(1, boss.progressBarAnim.GetInteger("ActionNum"));
        int level = gm.runSettings.levelNumber;
        Hit(boss.transform.position, 400);
        // 1000 - 400 = 600: the hit counts in full.
        Assert.Equal(600, boss.health);
        Hit(boss.transform.position, 5000);
        Engine.Seconds(4);
        // Besides the usual rewards, a defeat in the regular fight turns the end credits on and
        // drops no fake gem.
        Assert.True(endCredits.activeSelf);
        AssertRewards(boss.gameObject, level);
        Assert.Equal(0, Count("FakeGem"));
    }

    [Fact]
    public void Boss4InTheOpeningCutsceneFightDropsTheFakeGemAndLoadsCutScenes3()
    {
        // Tutorial step 4 makes this the opening-cutscene fight.
        Room("GM_Boss4", tutorialNum: 4);
        var boss = Pinballer(out var anim);
        Frames(2);
        Boss4ToVulnerable(boss, anim);
        Hit(boss.transform.position, 5000);
        Engine.Seconds(2.5f);
        // 2.5 seconds after the blow one fake gem is in the room. The active scene must become
        // CutScenes3 within 600.
        Assert.Equal(1, Count("FakeGem"));
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "CutScenes3", 600));
        // No coins drop in this fight. The credits object no longer exists once the scene has
        // changed.
        Assert.Equal(0, Coins(false));
        Assert.False(endCredits);
    }

    [Fact]
    public void Boss4FinalSceneSkipsTheFightAndOpensTheCredits()
    {
        // Tutorial step 5 makes this the final scene, where the fight is skipped.
        Room("GM_Boss4", tutorialNum: 5);
        var boss = Pinballer(out var anim);
        Frames(2);
        // During the first two frames the room moves the player from (0, -5) to (0, -2), and a gem
        // is already in place.
        Assert.Equal(Vector3.down * 2, player.transform.position);
        Assert.Equal(1, Count("Gem"));
        room4.StartBoss();
        Engine.Seconds(3);
        // Three seconds after the start the boss is in action 2 and no longer alive. The credits
        // are on, the player can move and the camera is back on the player.
        Assert.Equal(2, anim.GetInteger("ActionNum"));
        Assert.True(endCredits.activeSelf);
        Assert.True(player.GetComponent<PlayerAttack>().canMove);
        Assert.Same(player, cam.target);
        Assert.False(boss.GetComponent<EnemyHealth>().isAlive);
    }
    // ---------- J52 Boss 3 ----------

    Boss3 IceKnight(out Animator anim)
    {
        var go = BossObject("Boss3", out anim, out var sprite);
        // Raised to y 5.5; the test expects it back at exactly (0, 5.5) after its charges.
        go.transform.position = new Vector3(0, 5.5f, 0);
        go.SetActive(false);
        var boss = go.AddComponent<Boss3>();
        boss.myAnim = anim;
        boss.sprite = sprite;
        boss.body2D = go.GetComponent<Rigidbody2D>();
        // Both audio fields point at the same single AudioSource.
        boss.audioSource = boss.audioSource2 = go.GetComponent<AudioSource>();
        boss.damageCollider = go.AddComponent<BoxCollider2D>();
        boss.damageCollider.isTrigger = true;
        boss.damageCollider.size = new Vector2(2, 2);
        boss.materialSolidWhite = new Material { name = "White" };
        boss.materialPhaseTwo = new Material { name = "PhaseTwo" };
        boss.progressBarAnim = new GameObject("BossBar").AddComponent<Animator>();
        boss.newCamTarget = new GameObject("FightCamTarget");
        boss.groundTarget = new GameObject("GroundTarget").AddComponent<SpriteRenderer>();
        boss.groundTarget.enabled = false;
        // Each named part is a bare, inactive object set through reflection, so non-public fields
        // are reached too. The test later expects redLaser to be inactive once the red crystals
        // are broken.
        foreach (var name in new[] { "redLaser", "spawnBlockObject", "groundColliderWhenAtWall", "groundTargetBig", "damageColliderWhileMoving", "laserSound", "stoneDragSound" })
        {
            var part = new GameObject(name);
            part.SetActive(false);
            SetField(boss, name, part);
        }
        // Two cannons, each a child with its sorting control. The same transforms serve as the
        // shoot points, and the same objects get the cannon sprites.
        boss.sortingLayersForCannons = new[] { Child(go, "Cannon1").AddComponent<SortingLayerControll>(), Child(go, "Cannon2").AddComponent<SortingLayerControll>() };
        boss.spriteRenderersForCannons = boss.sortingLayersForCannons.Select(c => c.gameObject.AddComponent<SpriteRenderer>()).ToArray();
        boss.cannonShootPoints = boss.sortingLayersForCannons.Select(c => c.transform).ToArray();
        boss.cannonProjectiles = new[] { Bullet("IceBall"), Bullet("IceShard") };
        boss.icePillar = Pillar("IcePillar", false);
        boss.redPillar = Pillar("RedPillar", true);
        boss.swordStrike = Prefab("SwordStrike");
        boss.explosionPrefab = Prefab("Explosion");
        boss.phaseChangeExplosion = Prefab("PhaseExplosion");
        boss.gemPrefab = Prefab("Gem");
        // One empty array serves all three trap sides, so no fireball traps fire in this room.
        boss.trapsTop = boss.trapsLeft = boss.trapsRight = new FireballTrap[0];
        go.SetActive(true);
        return boss;
    }

    static GameObject Pillar(string name, bool red)
    {
        // Each pillar prefab is an Animator and SpriteRenderer with a 0.3 trigger circle. The red
        // flag is what the test later filters on.
        var p = Prefab(name, typeof(Animator), typeof(SpriteRenderer));
        p.AddComponent<CircleCollider2D>().isTrigger = true;
        p.GetComponent<CircleCollider2D>().radius = 0.3f;
        var crystal = p.AddComponent<IceCrystal>();
        crystal.myAnim = p.GetComponent<Animator>();
        // The normal and hit sprites share the one renderer, and the base sprite list has a single
        // entry named after the pillar.
        crystal.sprite = crystal.hitSprite = p.GetComponent<SpriteRenderer>();
        crystal.baseSprite = new[] { new Sprite { name = name } };
        crystal.isRedPillar = red;
        return p;
    }

    [Fact]
    public void Boss3RedCrystalsBrokenSendItChargingThenOpenToHitsAndItsDefeatEndsTheRoom()
    {
        Room("GM_Boss3");
        var boss = IceKnight(out var anim);
        var room = BossController<GM_Boss3>(out var bar, out var slider, out var text);
        room.boss = boss;
        // Two frames let the room read the boss's 1000 HP into the slider.
        Frames(2);
        Assert.Equal(1000, slider.maxValue);

        room.StartBoss();
        boss.StartBoss();                                         // a second start during the intro
        Assert.True(Engine.RunUntil(() => Count("TargetIndicator") > 0, 1500));   // the rows of crystals stand, red ones marked
        Engine.Seconds(1);
        Assert.True(boss.groundTarget.enabled);                   // the laser sight follows the player
        Assert.True(player.GetComponent<PlayerAttack>().canMove);
        var crystals = Object.FindObjectsOfType<IceCrystal>();
        // Every crystal in the room refers back to this boss.
        Assert.All(crystals, c => Assert.Same(boss, c.boss3));
        var red = crystals.Where(c => c.isRedPillar).ToList();
        // The count of red crystals may vary, but must lie between 1 and 8 and match the number of
        // target indicators, one per red crystal.
        Assert.InRange(red.Count, 1, 8);
        Assert.Equal(red.Count, Count("TargetIndicator"));
        float before = boss.health;
        foreach (var c in red) Hit(c.transform.position, 100);    // each red crystal breaks to one 100-damage swing
        // Once every red crystal is broken, the red laser part is switched off.
        Assert.All(red, c => Assert.True(c.isDestroyed));
        Assert.False(boss.redLaser.activeSelf);

        Assert.True(Engine.RunUntil(() => boss.progressBarAnim.GetInteger("ActionNum") == 1, 3000));   // charges done: open
        // When the bar opens, the boss is in action 8 and back at (0, 5.5).
        Assert.Equal(8, anim.GetInteger("ActionNum"));
        Assert.Equal(5.5f, boss.transform.position.y, 3);
        Assert.Equal(0, boss.transform.position.x, 3);
        Assert.True(Count("SwordStrike") > 0);                    // swords dropped along the charges
        // Finishes the fight with the shared defeat checks.
        Defeat(boss, bar);
    }
}
