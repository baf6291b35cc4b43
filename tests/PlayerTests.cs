// J20-J28 the player in a run: movement and dodge roll, attacks, damage dealt, abilities, health, XP, coins, drops and
// relics, through the player object as a run scene holds it (PlayerKit) and the stand-in's frames, input and 2D physics.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The player and the run scene's objects that it works with (camera, HUD, pools, relic strip), wired as a run
/// scene holds them. The run settings are the ones GameManager.SetNewRunSettings gives a new run.</summary>
public static class PlayerKit
{
    /// <summary>
    /// Creates a live scene object with the given tag. A null parent converts to false under
    /// Unity's object bool, so the object then stays at the scene root.
    /// </summary>
    public static GameObject Obj(string name, Transform parent = null, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        if (parent) go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// Unlike Obj, starts from Engine.NewPrefab. The kit only hands these objects to pools, drop
    /// fields and prefab fields as templates, and never uses them as the live objects a test
    /// checks.
    /// </summary>
    public static GameObject Prefab(string name, GameObject parent = null, string tag = "Untagged")
    {
        var go = Engine.NewPrefab(name);
        go.tag = tag;
        if (parent) go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>Makes objects on this layer meet only objects on the given layers.</summary>
    public static void OnlyMeets(string layer, params string[] others)
    {
        // Sets both directions for each of the 32 layers: layers in the list are un-ignored, and
        // every other layer is ignored. An earlier ignore on a kept pair is therefore cleared as
        // well.
        int l = LayerMask.NameToLayer(layer);
        var keep = others.Select(LayerMask.NameToLayer).ToList();
        for (int i = 0; i < 32; i++) Physics2D.IgnoreLayerCollision(l, i, !keep.Contains(i));
    }

    /// <summary>Sets a serialized private field, as the scene's inspector does.</summary>
    public static void SetField(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    /// <summary>
    /// Adds a 2D collider of type T and returns it, so the caller can size it in the same
    /// expression. Passing false gives a solid collider instead of a trigger.
    /// </summary>
    static T Trigger<T>(GameObject go, bool trigger = true) where T : Collider2D
    {
        var c = go.AddComponent<T>();
        c.isTrigger = trigger;
        return c;
    }

    /// <summary>A pooled pickup (coin or XP orb): "Coin" collider for the magnet, "Collectable" child for the pickup.</summary>
    static Coin PickupPrefab(string name, bool xp)
    {
        // The root's Pickup layer is the only one the PlayerPickup layer meets. That lets both the
        // player's magnet and its pickup collider see it, and the "Coin" tag marks it for the
        // magnet.
        var go = Prefab(name, null, "Coin");
        go.layer = LayerMask.NameToLayer("Pickup");
        Trigger<CircleCollider2D>(go).radius = 0.3f;
        var coin = go.AddComponent<Coin>();
        // Marked as pooled because the Pooler hands out copies of this object rather than the
        // scene creating them.
        coin.isPooledObject = true;
        coin.isXP = xp;
        // myAnim is a non-public serialized field, so it can only be filled by reflection, as the
        // inspector would.
        SetField(coin, "myAnim", go.AddComponent<Animator>());
        // The "Collectable" child has radius 0.2 against the root's 0.3. The player's pickup
        // collider therefore has to come closer to it than the magnet does to the root.
        var pickup = Prefab("Pickup", go, "Collectable");
        // Shares the root's Pickup layer, so the PlayerPickup colliders meet this child too.
        pickup.layer = go.layer;
        Trigger<CircleCollider2D>(pickup).radius = 0.2f;
        return coin;
    }

    /// <summary>The run scene's objects that the player needs, then the player. Returns the player object.</summary>
    public static GameObject CreatePlayer(GameManager gm, System.Action<GameManager> runSetup = null, int outfit = 0, System.Action<GameObject> playerSetup = null)
    {
        // The collision matrix: the pickup colliders meet only pickups, the feet only lava.
        OnlyMeets("PlayerPickup", "Pickup");
        // The pair matrix is symmetric, so this second call keeps the first call's rule:
        // PlayerPickup and PlayerGround ignore each other, since neither call keeps the other. The
        // feet's trigger then reports only Lava contacts.
        OnlyMeets("PlayerGround", "Lava");

        // Main camera, its holder shaken by CameraController.
        var camHolder = Obj("CameraHolder");
        var cam = Obj("Main Camera", camHolder.transform, "MainCamera");
        cam.AddComponent<Camera>();
        // An empty array rather than none, so CameraController gets a real array that holds no
        // pixel cameras.
        cam.AddComponent<CameraController>().pixelCameras = new UnityEngine.U2D.PixelPerfectCamera[0];
        cam.AddComponent<RipplePostProcessor>();

        // Currency lives on the GameManager object (CoinFountain reads it from there).
        var ui = Obj("Canvas");
        ui.AddComponent<Canvas>();
        // The name matters: the coin tests read this text with GameObject.Find("CoinsText").
        Obj("CoinsText", ui.transform).AddComponent<Text>();

        // Pools: coins, XP orbs, player projectiles, muzzles, blood.
        var pooler = Obj("Pooler").AddComponent<Pooler>();
        // The coin and XP pool entries come from the same builder and differ only in the isXP flag
        // given to PickupPrefab.
        SetField(pooler, "coin", PickupPrefab("Coin", false));
        SetField(pooler, "experience", PickupPrefab("Experience", true));
        var proj = Prefab("CrystalProjectile", null, "PlayerProjectileRanged");
        var projectile = proj.AddComponent<LightCrystalProjectile>();
        projectile.body2D = proj.AddComponent<Rigidbody2D>();
        // Zero gravity keeps a top-down shot on the line of its launch velocity instead of
        // falling.
        projectile.body2D.gravityScale = 0;
        projectile.playerDamage = proj.AddComponent<PlayerDamage>();
        projectile.playerDamage.damage = 5;
        projectile.damageColliderTrigger = Trigger<CapsuleCollider2D>(proj);
        projectile.deathTimer = 2;
        projectile.isPooledObject = true;
        projectile.hasMuzzleExplosion = true;
        projectile.sprite = proj.AddComponent<SpriteRenderer>();
        // Both the crystal and the event pool fields get this one projectile, so either kind of
        // player shot spawns the same object: 5 damage and a 2 second death timer.
        SetField(pooler, "crystalPlayerProjectile", projectile);
        SetField(pooler, "eventPlayerProjectile", projectile);
        var muzzle = Prefab("Muzzle").AddComponent<PlayerMuzzle>();
        muzzle.isPooledObject = true;
        SetField(pooler, "playerMuzzle", muzzle);
        var squirt = Prefab("BloodSquirt").AddComponent<SpriteChanger>();
        squirt.isPooled = true;
        squirt.sprites = new[] { new Sprite(), new Sprite() };
        squirt.spriteRenderer = squirt.gameObject.AddComponent<SpriteRenderer>();
        // The pool array holds the same SpriteChanger five times. Every blood entry therefore
        // refers to one object with two sprites.
        SetField(pooler, "bloodSquirts", Enumerable.Repeat(squirt, 5).ToArray());
        // Lets the objects created so far go through a frame before the run settings are built.
        Engine.Frames(1);

        // The run as the locker room starts it, then the test's own changes (relics, outfit, values).
        gm.modifierRelics ??= new int[0];
        gm.saveLoad.mouseAimEnabled = false; // aim follows the Move action
        // The outfit is written before SetNewRunSettings because the run's starting values depend
        // on it. AbilityOneZapsWithCostAndCooldown expects outfit 1 to start at 30 energy instead
        // of 20.
        gm.runSettings.selectedOutfitNum = outfit;
        gm.SetNewRunSettings(false);
        // Runs after the new-run values are set, so a test's relics, health or energy are in place
        // before any HUD or player component first runs.
        runSetup?.Invoke(gm);

        // Relic strip, info clouds, skill confirm button, drops manager.
        var strip = Obj("ProckedRelics", ui.transform).AddComponent<ProckedRelics>();
        // The strip's lists start empty. RelicProcked adds to them, and
        // CursedRelicDrawsANegativeRelic checks their order.
        strip.currentProckedRelics = new List<int>();
        strip.currentRelicObjects = new List<GameObject>();
        strip.relicPrefab = Prefab("ProckedRelic");
        var icon = Prefab("Icon", strip.relicPrefab).AddComponent<Image>();
        // The "Icon" Image child is the item's image. The relic test later reads its sprite with
        // GetComponentInChildren<Image>.
        strip.relicPrefab.AddComponent<ProckedRelicItem>().image = icon;
        // Builds two clouds, the relic cloud and the general cloud, which differ only in
        // isGeneralInfoCloud. The relic tests check gm.relicInfoTextCloud and
        // gm.generalInfoTextCloud separately.
        foreach (var general in new[] { false, true })
        {
            var cloud = Obj(general ? "GeneralInfoCloud" : "RelicInfoCloud", ui.transform).AddComponent<RelicInfoTextCloud>();
            cloud.isGeneralInfoCloud = general;
            cloud.text = Obj("Text", cloud.transform).AddComponent<TextMeshProUGUI>();
            cloud.rectTransform = cloud.gameObject.AddComponent<RectTransform>();
        }
        var confirm = Obj("SkillConfirmButton", ui.transform).AddComponent<SkillConfirmButton>();
        // The rolling test expects gm.skillCOnfirmButton to be active while the roll waits for its
        // launch.
        confirm.rectTransform = confirm.gameObject.AddComponent<RectTransform>();
        gm.powerUpManager.audio = gm.powerUpManager.gameObject.AddComponent<AudioSource>();
        gm.powerUpManager.positivePuff = Prefab("PositivePuff");
        gm.collectableCloset = Obj("CollectableCloset").AddComponent<CollectableCloset>();
        // Keeps a negative relic effect the GameManager already has, and builds one with a sprite
        // child only when the field is empty.
        if (!gm.negativeRelicEffect)
        {
            gm.negativeRelicEffect = Prefab("NegativeRelicEffect");
            Prefab("Sprite", gm.negativeRelicEffect).AddComponent<SpriteRenderer>();
        }

        // HUD: hearts, energy gauge, XP bar.
        var hearts = Obj("HealthUI", ui.transform);
        hearts.SetActive(false);
        var healthUI = hearts.AddComponent<HealthUI>();
        healthUI.normalHeart = Prefab("Heart");
        healthUI.normalHeart.AddComponent<Animator>();
        // The normal heart gets an "Inner" child with its own Animator, beside the Animator on the
        // heart itself.
        Prefab("Inner", healthUI.normalHeart).AddComponent<Animator>();
        healthUI.soulHeart = Prefab("SoulHeart");
        healthUI.soulHeart.AddComponent<Animator>();
        healthUI.temporaryHealth = Prefab("TemporaryHeart");
        healthUI.temporaryHealth.AddComponent<Animator>();
        hearts.SetActive(true);
        Obj("AttackWaveSliderFill", ui.transform).AddComponent<RectTransform>();
        // Found by name: the attack test reads this Text and expects "20/20" at the start of a
        // run.
        Obj("AttackWaveText", ui.transform).AddComponent<Text>();
        var xp = Obj("XPBar", ui.transform);
        xp.SetActive(false);
        var levels = xp.AddComponent<PlayerLevelManager>();
        levels.xpBar = xp.AddComponent<Slider>();
        levels.fill = Obj("Fill", xp.transform).AddComponent<Image>();
        // Named so DropsOfExperience can check that a level up swaps the fill to this sprite by
        // comparing the name "golden".
        levels.goldenFillSprite = new Sprite { name = "golden" };
        var levelIcon = Obj("LevelIcon", xp.transform);
        levelIcon.AddComponent<Image>().enabled = false;
        levels.levelText = Obj("LevelText", levelIcon.transform).AddComponent<TextMeshProUGUI>();
        levels.audio = xp.AddComponent<AudioSource>();
        xp.SetActive(true);

        // Ability bar (Skills): three slots and the fourth that the arrays hold.
        var skillsGo = Obj("Skills", ui.transform);
        var skills = skillsGo.AddComponent<Skills>();
        skills.audioSource = skillsGo.AddComponent<AudioSource>();
        // Builds four Images named n0 to n3 under the Skills object. Each per-slot array therefore
        // has four entries: three bar slots and the fourth the arrays hold.
        Image[] Images(string n) => Enumerable.Range(0, 4).Select(i => Obj(n + i, skillsGo.transform).AddComponent<Image>()).ToArray();
        skills.skillIcons = Images("Icon");
        skills.cooldownImages = Images("Cooldown");
        skills.buttonImages = Images("Button");
        skills.soulHeartImages = Images("SoulHeart");
        skills.energyCostTexts = Enumerable.Range(0, 4).Select(i => Obj("Cost" + i, skillsGo.transform).AddComponent<TextMeshProUGUI>()).ToArray();
        skills.skillIconSprites = Enumerable.Range(0, 4).Select(i => new Sprite { name = "gemSkill" + i }).ToArray();
        // Three outfit sprites against four gem sprites. Only the gem array has an entry for the
        // fourth index.
        skills.baseSkillIconSprites = Enumerable.Range(0, 3).Select(i => new Sprite { name = "outfitSkill" + i }).ToArray();
        skills.soulHeartSprites = new[] { new Sprite(), new Sprite() };
        skills.readyButtonSprite = new Sprite { name = "ready" };
        skills.baseButtonSprite = new Sprite { name = "base" };
        skills.outOfManaButtonSprite = new Sprite { name = "outOfMana" };
        skills.currentZombiesList = new List<PlayerZombie>();
        var fear = Prefab("FearExplosion", null, "PlayerProjectile");
        Prefab("Hit", fear, "PlayerProjectile");
        // GetChild(0) is the "Hit" child made on the previous line, since it is the prefab's only
        // child. Its PlayerDamage is the explosion's damage source.
        fear.AddComponent<FearExplosion>().playerDamage = fear.transform.GetChild(0).gameObject.AddComponent<PlayerDamage>();
        skills.fearExplosionPrefab = fear;

        // The player: body, feet, melee hitbox, pickup and magnet colliders, rolling ball.
        var player = new GameObject("Player");
        player.SetActive(false);
        player.tag = "Player";
        var body = player.AddComponent<Rigidbody2D>();
        body.gravityScale = 0;
        player.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        var anim = player.AddComponent<Animator>();
        var sprite = player.AddComponent<SpriteRenderer>();
        var attack = player.AddComponent<PlayerAttack>();
        var movement = player.AddComponent<PlayerMovement>();
        var health = player.AddComponent<PlayerHealth>();
        // The attack and health components share one body and one Animator. Knockback, dash
        // velocity and ActionNum all act on the same objects.
        attack.body2D = health.body2D = body;
        attack.myAnim = health.myAnim = anim;
        attack.movement = movement;
        health.playerAttack = attack;
        health.sprite = sprite;
        health.missText = Prefab("MissText");
        health.burnDust = Prefab("BurnDust");
        health.frostSlider = Obj("FrostSlider", ui.transform).AddComponent<Slider>();
        var feet = Obj("PlayerGround", player.transform);
        feet.layer = LayerMask.NameToLayer("PlayerGround");
        Trigger<BoxCollider2D>(feet).size = new Vector2(0.4f, 0.2f);
        feet.AddComponent<PlayerGround>();
        attack.damageCollider = Obj("DamageCollider", player.transform, "PlayerProjectile");
        // The hitbox sits one unit in front of the player. MeleeHitboxDamagesTheEnemyItTouches
        // puts the enemy at x 1.2, where this box reaches it once the player faces right.
        attack.damageCollider.transform.localPosition = Vector3.right;
        Trigger<BoxCollider2D>(attack.damageCollider);
        attack.playerDamage = attack.damageCollider.AddComponent<PlayerDamage>();
        attack.playerDamage.damage = 10;
        // Damage ID 2 is the ID the relic multipliers and crit chance apply to, in
        // ReturnDamageAppliesRelicMultipliers. A hit with ID 1 keeps its base 10.
        attack.playerDamage.damageID = new List<int> { 2 };
        attack.playerDamage.critPrefab = Prefab("CritText");
        // Off until an attack turns it on. The attack tests check activeSelf to tell a swing
        // happened.
        attack.damageCollider.SetActive(false);
        // The roll skill deals its damage through the melee hitbox's own PlayerDamage, so the two
        // share one damage value and ID list.
        attack.rollSkillPlayerDamage = attack.playerDamage;
        attack.powerSlider = Obj("PowerSlider", ui.transform).AddComponent<Slider>();
        attack.directionArrow = Obj("DirectionArrow", player.transform);
        attack.directionArrow.SetActive(false);
        var wave = Prefab("AttackWave", null, "PlayerProjectileRanged");
        wave.AddComponent<Rigidbody2D>().gravityScale = 0;
        Trigger<BoxCollider2D>(wave);
        var empowered = wave.AddComponent<EmpoweredAttack>();
        empowered.body2D = wave.GetComponent<Rigidbody2D>();
        empowered.particleSystem = wave.AddComponent<ParticleSystem>();
        empowered.gradients = new[] { new Gradient(), new Gradient(), new Gradient() };
        empowered.playerDamage = wave.AddComponent<PlayerDamage>();
        // The energy wave deals 8 damage with ID 2. EmpoweredAttack moves it with its zero-gravity
        // body, which the Shoot test expects at speed 12.
        empowered.playerDamage.damage = 8;
        empowered.playerDamage.damageID = new List<int> { 2 };
        attack.attackWaveForPowerUp = wave;
        attack.groundBoom = Prefab("GroundBoom");
        // The collectable collider and the coin magnet both go on PlayerPickup, so they meet only
        // Pickup-layer objects such as the pooled coin and XP roots and their "Collectable"
        // children.
        foreach (var collector in new[] { Obj("CollectableCollider", player.transform), Obj("CoinMagnet", player.transform) })
        {
            collector.layer = LayerMask.NameToLayer("PlayerPickup");
            Trigger<CircleCollider2D>(collector);
        }
        // Found by name after the loop, because the loop does not keep track of which collector is
        // which.
        player.transform.Find("CollectableCollider").gameObject.AddComponent<CollectableCollider>();
        player.transform.Find("CoinMagnet").gameObject.AddComponent<CoinMagnet>();
        var ball = Obj("RollingBall", player.transform);
        ball.AddComponent<CircleCollider2D>().radius = 0.4f;
        var rolling = ball.AddComponent<PlayerRolling>();
        rolling.body2D = body;
        rolling.playerAttack = attack;
        rolling.audioSource = ball.AddComponent<AudioSource>();
        // Inactive from the start. RollingAbilityBouncesOffWalls switches it on by hand after the
        // launch.
        ball.SetActive(false);

        playerSetup?.Invoke(player); // the scene's own fields on the player's components
        player.SetActive(true);
        // Two frames let the player's components run Start and a first Update before the caller
        // drives input or checks values.
        Engine.Frames(2);
        return player;
    }
}

public class PlayerTests : EngineTest
{
    /// <summary>
    /// Looks the action up by name in the current GameManager's input asset. Tests drive input
    /// through SetValue and Press on what it returns.
    /// </summary>
    static UnityEngine.InputSystem.InputAction Act(string name) => GameManager.instance.playerInput.actions[name];

    /// <summary>
    /// Both properties read GameManager.instance on every use, so they follow whatever instance
    /// NewGameManager last created.
    /// </summary>
    static GameManager gm => GameManager.instance;
    static RunSettings run => GameManager.instance.runSettings;

    GameObject NewPlayer(System.Action<GameManager> runSetup = null, int outfit = 0)
    {
        // A fixed seed makes the random rolls repeat from run to run, such as crits, misses and
        // how many health drops spawn.
        Random.seed = 7;
        NewGameManager();
        return PlayerKit.CreatePlayer(GameManager.instance, runSetup, outfit);
    }

    // ---- J20 movement and dodge roll ----

    [Fact]
    public void MoveActionWalksThePlayerAndDodgeRollDashesThenStops()
    {
        var player = NewPlayer();
        var body = player.GetComponent<Rigidbody2D>();
        Act("Move").SetValue(new Vector2(-0.6f, 0f));
        Frames(10);
        // A -0.6 push on x is expected to give a velocity of exactly (-6, 0), to flip localScale.x
        // to -1 and to set ActionNum 1.
        Assert.Equal(new Vector2(-6, 0), body.velocity);
        Assert.True(player.transform.position.x < -0.5f);
        Assert.Equal(-1, player.transform.localScale.x);
        Assert.Equal(1, player.GetComponent<Animator>().GetInteger("ActionNum"));

        Act("Dodgeroll").Press();
        Frames(2);
        var attack = player.GetComponent<PlayerAttack>();
        Assert.True(attack.isDodging);
        // The dodge moves at speed 9. Move is still held through it, so after 0.8 seconds the walk
        // velocity (-6, 0) is expected back.
        Assert.Equal(9f, body.velocity.magnitude, 3);
        Engine.Seconds(0.8f);
        Assert.False(attack.isDodging);
        Assert.Equal(new Vector2(-6, 0), body.velocity);

        Act("Move").SetValue(new Vector2(0.3f, 0.1f));
        Frames(3);
        // The small push (0.3, 0.1) is expected to leave the player standing, with zero velocity
        // and ActionNum 0.
        Assert.Equal(Vector2.zero, body.velocity);
        Assert.Equal(0, player.GetComponent<Animator>().GetInteger("ActionNum"));
        NoErrors();
    }

    [Fact]
    public void FrostAndSpeedRelicsSetTheWalkSpeed()
    {
        // Relic 169 at value 50 is expected to raise the walk speed from 6 to 9, that is 6 times
        // 1.5.
        var player = NewPlayer(g => { run.currentRelics.Add(169); g.relicNormalValues[169] = 50; });
        var body = player.GetComponent<Rigidbody2D>();
        Act("Move").SetValue(new Vector2(0, 1));
        Frames(3);
        Assert.Equal(9f, body.velocity.y, 3);

        var frost = PlayerKit.Obj("FrostAura", null, "PlayerModifier");
        frost.AddComponent<CircleCollider2D>().isTrigger = true;
        // A trigger tagged PlayerModifier with strength 0.5, placed on the player, is expected to
        // set currentFrost near 0.5. The speed is then 9 × (1 − 0.9 × 0.5) = 4.95.
        frost.AddComponent<PlayerModifierAoe>().effectStrenght = 0.5f;
        frost.transform.position = player.transform.position;
        Frames(2);
        Frames(2);
        Assert.InRange(gm.playerHealth.currentFrost, 0.49f, 0.5f);
        Assert.InRange(body.velocity.y, 4.9f, 5.0f); // 9 less 90% of the frost's half
        Assert.True(gm.playerHealth.frostSlider.gameObject.activeSelf);
    }

    [Fact]
    public void RollingAbilityBouncesOffWalls()
    {
        // Equips gem 0 in the first gem slot. The roll it gives is started from the Ability 2
        // action.
        var player = NewPlayer(g => run.equipedGems[0] = 0);
        var body = player.GetComponent<Rigidbody2D>();
        var wall = PlayerKit.Obj("Wall", null, "Wall");
        wall.AddComponent<BoxCollider2D>().size = new Vector2(1, 20);
        wall.transform.position = new Vector3(4, 0);
        Engine.Seconds(1.1f); // the slots' first-second lockout
        Act("Ability 2").Press();
        Frames(2);
        var attack = player.GetComponent<PlayerAttack>();
        Assert.True(attack.isRolling);
        Assert.True(gm.skillCOnfirmButton.gameObject.activeSelf);
        Assert.Equal(12, run.currentEnergy); // 20 less the gem's 8
        Engine.Seconds(0.2f);
        // Attack launches the waiting roll at speed 10 along x, toward the wall.
        Act("Attack").Press();
        Frames(2);
        player.transform.Find("RollingBall").gameObject.SetActive(true); // the rolling animation shows the ball
        Assert.Equal(10f, body.velocity.x, 2);
        // The wall is 1 wide at x 4, so its face is at 3.5. Within 120 frames the ball must turn
        // back, with x velocity below zero, while still left of x 4 and at speed 10.
        Assert.True(Engine.RunUntil(() => body.velocity.x < 0, 120));
        Assert.True(player.transform.position.x < 4);
        Assert.Equal(10f, body.velocity.magnitude, 2);
        NoErrors();
    }

    // ---- J21 attacks ----

    [Fact]
    public void AttackPressesStepTheComboAndShootFiresAnEnergyWave()
    {
        var player = NewPlayer();
        var attack = player.GetComponent<PlayerAttack>();
        var energyText = GameObject.Find("AttackWaveText").GetComponent<Text>();
        Assert.Equal("20/20", energyText.text);

        // The first press is expected to turn on the hitbox, set attackState 1 and set ActionNum
        // 2.
        Act("Attack").Press();
        Frames(2);
        Assert.True(attack.damageCollider.activeSelf);
        Assert.Equal(1, attack.attackState);
        Assert.Equal(2, player.GetComponent<Animator>().GetInteger("ActionNum"));
        Engine.Seconds(0.3f);
        // A press 0.3 seconds later steps the combo to state 2 and adds damage ID 12. After a
        // second with no press the combo falls back to 0.
        Act("Attack").Press();
        Frames(2);
        Assert.Equal(2, attack.attackState);
        Assert.Contains(12, attack.playerDamage.damageID);
        Engine.Seconds(1f);
        Assert.Equal(0, attack.attackState);

        // With energy, Shoot is expected to leave the hitbox off and fire a wave at speed 12. It
        // costs 1 energy, shown as "19/20" and mirrored in run.currentEnergy.
        Act("Shoot").Press();
        Engine.Seconds(0.1f);
        Assert.False(attack.damageCollider.activeSelf);
        var wave = Object.FindObjectOfType<EmpoweredAttack>();
        Assert.NotNull(wave);
        Assert.Equal(12f, wave.body2D.velocity.magnitude, 3);
        Assert.Equal(19, attack.remainingEnergy);
        Assert.Equal("19/20", energyText.text);
        Assert.Equal(19, run.currentEnergy);
        NoErrors();
    }

    [Fact]
    public void EnergyRulesEmptyGaugeMeleeOnlyAndGainsCapped()
    {
        var player = NewPlayer(g => run.currentEnergy = 0);
        var attack = player.GetComponent<PlayerAttack>();
        Act("Shoot").Press();
        Engine.Seconds(0.1f);
        Assert.Null(Object.FindObjectOfType<EmpoweredAttack>());
        Assert.True(attack.damageCollider.activeSelf); // no energy: a plain swing

        // ChangeEnergyAmount clamps to the range 0 to max: 0 + 50 gives 20, and 20 − 30 gives 0.
        attack.ChangeEnergyAmount(50);
        Assert.Equal(20, attack.remainingEnergy);
        attack.ChangeEnergyAmount(-30);
        Assert.Equal(0, attack.remainingEnergy);
        Assert.Equal("0/20", GameObject.Find("AttackWaveText").GetComponent<Text>().text);
    }

    // ---- J22 damage dealt ----

    internal static EnemyBase NewEnemy(Vector3 at, float hp = 100)
    {
        var go = PlayerKit.Obj("Enemy", null, "Enemy");
        // Inactive while its fields are set, so EnemyBase first runs with its slider, fill, path
        // and hit points in place.
        go.SetActive(false);
        go.transform.position = at;
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var enemy = go.AddComponent<EnemyBase>();
        enemy.body2D = go.AddComponent<Rigidbody2D>();
        // A kinematic body is not pushed by the player, so the enemy stays where the test put it.
        enemy.body2D.bodyType = RigidbodyType2D.Kinematic;
        enemy.myAnim = go.AddComponent<Animator>();
        enemy.sprite = go.AddComponent<SpriteRenderer>();
        enemy.aiPath = go.AddComponent<Pathfinding.AIPath>();
        enemy.slider = PlayerKit.Obj("HP", go.transform).AddComponent<Slider>();
        enemy.slider.maxValue = hp;
        enemy.fill = PlayerKit.Obj("Fill", go.transform).AddComponent<Image>();
        enemy.bodyHitSounds = new AudioClip[0];
        enemy.maxHP = enemy.currentHP = hp;
        enemy.isAlive = true;
        enemy.canBeStaggered = false;
        go.SetActive(true);
        return enemy;
    }

    [Fact]
    public void MeleeHitboxDamagesTheEnemyItTouches()
    {
        var player = NewPlayer();
        var enemy = NewEnemy(new Vector3(1.2f, 0));
        Engine.Seconds(0.3f);
        Assert.Equal(100, enemy.currentHP);
        // One frame of moving right turns the player to face right. Then the input and velocity
        // are zeroed, so the hitbox swings from a standing place.
        Act("Move").SetValue(new Vector2(1, 0));
        Frames(1);
        Act("Move").SetValue(Vector2.zero);
        Frames(1);
        player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Act("Attack").Press();
        Frames(4);
        // The hitbox's 10 damage takes the enemy from 100 to 90, and its HP slider follows.
        Assert.Equal(90, enemy.currentHP);
        Assert.Equal(90, enemy.slider.value);
        NoErrors();
    }

    [Fact]
    public void ReturnDamageAppliesRelicMultipliersOnlyToCritableHitsAndCrits()
    {
        // Relic 12 at value 50 is expected to raise an ID-2 hit from 10 to 15. Relic 159 starts at
        // 0, so it adds no crit chance yet.
        var player = NewPlayer(g => { run.currentRelics.AddRange(new[] { 12, 159 }); g.relicNormalValues[12] = 50; g.relicNormalValues[159] = 0; });
        var melee = player.GetComponent<PlayerAttack>().playerDamage;
        Assert.Equal(new Vector2(15, 0), melee.ReturnDamage(Vector3.zero));
        melee.damageID = new List<int> { 1 };
        // With ID 1 the same hitbox returns its base 10, so the multiplier applies only to ID-2
        // hits.
        Assert.Equal(new Vector2(10, 0), melee.ReturnDamage(Vector3.zero));

        // Relic 159 raises the 5% crit chance of ID-2 hits; at +2000% every hit crits for double.
        gm.relicNormalValues[159] = 2000;
        var crit = PlayerKit.Obj("Crit", player.transform).AddComponent<PlayerDamage>();
        crit.damage = 10;
        crit.damageID = new List<int> { 2 };
        crit.critPrefab = PlayerKit.Prefab("CritText");
        Assert.Equal(new Vector2(15, 0), crit.ReturnDamage(Vector3.zero)); // before its crit settings are read
        Engine.Seconds(0.3f);
        // After its settings are read, every hit crits at this chance: 15 doubled to 30, with y
        // set to 1 where the non-crit results show 0.
        Assert.Equal(new Vector2(30, 1), crit.ReturnDamage(Vector3.zero));
    }

    // ---- J23 abilities ----

    [Fact]
    public void AbilityOneZapsWithCostAndCooldown()
    {
        var player = NewPlayer(null, 1);
        var skills = Object.FindObjectOfType<Skills>();
        Assert.Equal("3", skills.energyCostTexts[0].text);
        // Outfit 1's first ability costs 3, as its cost text shows. It starts from 30 energy.
        Assert.Equal(30, run.currentEnergy); // outfit 1 starts with 10 more
        Act("Ability 1").Press();
        Frames(2);
        Assert.Equal(30, run.currentEnergy); // the first second is locked
        Engine.Seconds(1f);
        Act("Ability 1").Press();
        Frames(2);
        var attack = player.GetComponent<PlayerAttack>();
        Assert.True(attack.isDodging);
        // The zap is a dash at speed 30 that counts as dodging. It costs 3 (30 to 27) and sets a 4
        // second cooldown.
        Assert.Equal(30f, player.GetComponent<Rigidbody2D>().velocity.magnitude, 2);
        Assert.Equal(27, run.currentEnergy);
        Assert.Equal(4f, skills.coolDownHolders[0], 1);
        Engine.Seconds(0.7f);
        Assert.False(attack.isDodging);
        // A press during the cooldown is expected to spend nothing, while the cooldown image still
        // shows a fill above 0.
        Act("Ability 1").Press();
        Frames(2);
        Assert.Equal(27, run.currentEnergy); // still cooling down
        Assert.True(skills.cooldownImages[0].fillAmount > 0);
        NoErrors();
    }

    [Fact]
    public void KnightAbilityCostsSoulHeartsAndFearExplosionSpawns()
    {
        NewPlayer(null, 2);
        // Outfit 2 starts with 6 soul hearts. Its first ability costs one and is expected to leave
        // extraMaxEnergy at −5 and a FearExplosion in the scene.
        Assert.Equal(6, run.playerSoulHP);
        Engine.Seconds(1.1f);
        Act("Ability 1").Press();
        Engine.Seconds(0.3f);
        Assert.Equal(5, run.playerSoulHP);
        Assert.Equal(-5, run.extraMaxEnergy);
        Assert.NotNull(Object.FindObjectOfType<FearExplosion>());
        NoErrors();
    }

    // ---- J24 player health ----

    static GameObject EnemyHit(Vector3 at)
    {
        // A trigger tagged EnemyProjectile with no other component. The tests treat its tag and
        // its contact with the player as a hit.
        var hit = PlayerKit.Obj("EnemyAttack", null, "EnemyProjectile");
        hit.AddComponent<BoxCollider2D>().isTrigger = true;
        hit.transform.position = at;
        return hit;
    }

    [Fact]
    public void EnemyHitsTakeTemporarySoulThenHealthAndDeathOpensTheEndScreen()
    {
        var player = NewPlayer();
        var hearts = Object.FindObjectOfType<HealthUI>();
        Assert.Equal(6, run.playerHealthHolder);
        Assert.Equal(6, hearts.normalHeartsList.Count);
        // Adding health with arguments (0, 1, 1) is expected to add two heart objects beyond the
        // six normal hearts.
        gm.playerHealth.HealthChange(0, 1, 1);
        Assert.Equal(2, hearts.transform.childCount - 6);

        // The end screen and pause menu must exist before the player dies, because death is
        // expected to set the end screen's ActionNum to 1.
        var end = PlayerKit.Obj("EndScreen").AddComponent<EndScreen>();
        end.gameObject.AddComponent<Animator>();
        end.enemiesKilledText = end.roomsClearedText = end.coinText = PlayerKit.Obj("T", end.transform).AddComponent<TextMeshProUGUI>();
        gm.pauseMenu = PlayerKit.Obj("PauseMenu").AddComponent<PauseMenu>();
        gm.pauseMenu.gameObject.SetActive(false);
        gm.pauseMenu.gamepadCursorControl = PlayerKit.Obj("Cursor");

        // The relic is held only for the first hit. With one temporary heart, the hit of 2 empties
        // that pool and stops, leaving the soul heart at 1.
        run.currentRelics.Add(153);                                     // stress ball: a hit takes 2, but no more than the pool
        var hit = EnemyHit(player.transform.position + Vector3.right * 0.3f);
        Frames(3);
        run.currentRelics.Remove(153);
        Assert.Equal(0, run.playerTemporaryHP);
        Assert.Equal(1, run.playerSoulHP);
        Assert.True(gm.playerHealth.isDamaged);
        Assert.True(player.GetComponent<Rigidbody2D>().velocity.x < 0); // knocked away
        Object.Destroy(hit);
        // After 1.5 seconds the damaged state is expected to be over, so the next hit counts.
        Engine.Seconds(1.5f);
        Assert.False(gm.playerHealth.isDamaged);
        for (int i = 0; i < 10 && !gm.playerHealth.isDead; i++) // 7 hits; one may miss (1%, 2% on the last heart)
        {
            hit = EnemyHit(player.transform.position);
            Frames(3);
            Object.Destroy(hit);
            Engine.Seconds(1.5f);
        }
        Assert.Equal(0, run.playerSoulHP);
        Assert.Equal(0, run.playerHealthHolder);
        Assert.True(gm.playerHealth.isDead);
        // Death is expected to start the end screen and leave no saved run.
        Assert.Equal(1, end.GetComponent<Animator>().GetInteger("ActionNum"));
        Assert.False(gm.saveLoad.hasSavedRun);
        NoErrors();
    }

    [Fact]
    public void ExtraLifeRevivesAtFullHealthAndHealsStopAtMax()
    {
        var player = NewPlayer(g => { run.extraLives = 1; run.playerHealthHolder = 1; });
        // Healing from 1: +3 gives 4, and +5 stops at the maximum of 6. Then −5 leaves 1, so the
        // next hit is fatal.
        gm.playerHealth.HealthChange(3);
        Assert.Equal(4, run.playerHealthHolder);
        gm.playerHealth.HealthChange(5);
        Assert.Equal(6, run.playerHealthHolder);
        gm.playerHealth.HealthChange(-5);
        EnemyHit(player.transform.position);
        Engine.Seconds(0.5f);
        // The extra life is spent on that death and revives the player at the full 6.
        Assert.Equal(6, run.playerHealthHolder);
        Assert.Equal(0, run.extraLives);
        Assert.False(gm.playerHealth.isDead);
    }

    // ---- J25 XP and levels ----

    [Fact]
    public void DropsOfExperienceArePickedUpAndFillTheBarToALevel()
    {
        var player = NewPlayer();
        var levels = gm.playerLevelManager;
        Assert.Equal(100, levels.xpBar.maxValue);
        // A plain XP drop at the player is picked up within 0.2 seconds and adds 5 of the bar's
        // 100.
        levels.SpawnExperience(player.transform.position, false);
        Engine.Seconds(0.2f);
        Assert.Equal(5f, run.currentXp, 3);
        Assert.Equal(5f, levels.xpBar.value, 3);

        // The room clear drop adds 30% of the 95 still missing, which is 28.5, for 33.5 in all.
        levels.SpawnExperience(player.transform.position, false, true); // room clear: 30% of the 95 left
        Engine.Seconds(0.2f);
        Assert.Equal(5f + 28.5f, run.currentXp, 3);
        // 70 more crosses 100. The test expects level 1, a ready next level, the golden fill and
        // currentXp back at 0.
        levels.GainXP(70);
        Assert.Equal(1, run.currentPlayerLevel);
        Assert.True(run.nextLevelReady);
        Assert.Equal("1", levels.levelText.text);
        Assert.Equal("golden", levels.fill.sprite.name);
        Assert.Equal(0, run.currentXp);
        NoErrors();
    }

    // ---- J26 coins ----

    [Fact]
    public void SpawnedCoinsAreMagnetedAndCollectedIntoTheCoinText()
    {
        var player = NewPlayer();
        // The three coins spawn 1.5 units to the right. The magnet must pull them in within 300
        // frames.
        gm.currency.SpawnCoins(player.transform.position + new Vector3(1.5f, 0), 3);
        Assert.True(Engine.RunUntil(() => run.coins == 3, 300));
        Assert.Equal("3", GameObject.Find("CoinsText").GetComponent<Text>().text);
        Assert.Equal(3, gm.currency.coinsThisRound);

        PlayerKit.Obj("Fountain").AddComponent<CoinFountain>().transform.position = player.transform.position;
        Assert.True(Engine.RunUntil(() => run.coins == 4, 300));
        // Spending 4 shows "0", while coinsThisRound stays at the 4 gathered.
        gm.currency.AddCurrency(-4, 1);
        Assert.Equal("0", GameObject.Find("CoinsText").GetComponent<Text>().text);
        Assert.Equal(4, gm.currency.coinsThisRound);

        // Set before CoinsUpdateUI is added, so its first frame shows the 7 carried coins.
        run.coins = 7;                                            // a scene's CoinsUpdateUI shows the carried coins when it loads
        PlayerKit.Obj("CoinsUpdater").AddComponent<CoinsUpdateUI>();
        Frames(1);
        Assert.Equal("7", GameObject.Find("CoinsText").GetComponent<Text>().text);
        NoErrors();
    }

    // ---- J27 drops ----

    static GameObject Drop<T>(string name) where T : Component
    {
        // Builds a drop template: a trigger, an Animator and PowerUpPickUp beside the drop's own
        // component T.
        var p = PlayerKit.Prefab(name);
        p.AddComponent<CircleCollider2D>().isTrigger = true;
        p.AddComponent<Animator>();
        p.AddComponent<PowerUpPickUp>();
        p.AddComponent<T>();
        return p;
    }

    [Fact]
    public void HealthEnergyAndKeyDropsArePickedUpByWalkingOverThem()
    {
        var player = NewPlayer(g => { run.playerHealthHolder = 3; run.currentEnergy = 10; });
        var pm = gm.powerUpManager;
        // Every health drop field gets the same Heart template, so whichever drop DropHealth picks
        // spawns a heart worth 1.
        pm.normalHealthDrop = pm.normal2xHealthDrop = Drop<HealthPickUp>("Heart");
        pm.normalHealthDrop.GetComponent<HealthPickUp>().HPamount = 1;
        pm.normalHealthDrop.GetComponent<HealthPickUp>().plusText = PlayerKit.Prefab("Plus");
        pm.soulHealthDrop = pm.soul2xHealthDrop = pm.normalHealthDrop;
        pm.DropHealth(player.transform.position + Vector3.up * 3);
        var drop = Object.FindObjectOfType<HealthPickUp>();
        // Spawned drops go under the collectable closet. Moving the drop onto the player collects
        // it, taking health from 3 to 4 and setting ActionNum 2.
        Assert.Same(gm.collectableCloset.transform, drop.transform.parent);
        drop.transform.position = player.transform.position;
        Frames(3);
        Assert.Equal(4, run.playerHealthHolder);
        Assert.Equal(2, drop.GetComponent<Animator>().GetInteger("ActionNum"));

        Object.Instantiate(Drop<AttackWavePowerUp>("Energy"), player.transform.position, Quaternion.identity);
        Frames(3);
        // The energy drop adds 5 (10 to 15), and the key gives one free upgrade. After 2.5 seconds
        // no pickup object is left.
        Assert.Equal(15, run.currentEnergy);
        Object.Instantiate(Drop<BossRewardKey>("Key"), player.transform.position, Quaternion.identity).GetComponent<BossRewardKey>().keyText = PlayerKit.Prefab("KeyText");
        Frames(3);
        Assert.Equal(1, run.freeUpgrades);
        Engine.Seconds(2.5f);
        Assert.Null(Object.FindObjectOfType<PowerUpPickUp>());
        NoErrors();
    }

    [Fact]
    public void DropsStopAfterThreeHealthsUnlessForced()
    {
        var player = NewPlayer();
        var pm = gm.powerUpManager;
        pm.normalHealthDrop = pm.normal2xHealthDrop = pm.soulHealthDrop = pm.soul2xHealthDrop = Drop<PowerUpPickUp>("Heart");
        // Four calls spawn 3 or 4 health drops by the seeded roll. A further plain call adds none,
        // and only a forced call spawns again.
        for (int i = 0; i < 4; i++) pm.DropHealth(Vector3.up * 5);
        int spawned = pm.healthsSpawned;
        Assert.InRange(spawned, 3, 4);
        pm.DropHealth(Vector3.up * 5);
        Assert.Equal(spawned, pm.healthsSpawned);
        pm.DropHealth(Vector3.up * 5, true);
        Assert.True(pm.healthsSpawned > spawned);
    }

    // ---- J28 relics ----

    RelicPickup NewRelic(int id, Vector3 at, bool cursed = false)
    {
        var go = PlayerKit.Obj("Relic" + id);
        // Inactive while its fields are set. The confirm action is the Attack action, so pressing
        // Attack takes the relic.
        go.SetActive(false);
        go.transform.position = at;
        go.AddComponent<CircleCollider2D>().isTrigger = true;
        var relic = go.AddComponent<RelicPickup>();
        relic.relicID = id;
        relic.isCursed = cursed;
        relic.confirmAction = UnityEngine.InputSystem.InputActionReference.Create(Act("Attack"));
        PlayerKit.SetField(relic, "sprite", go.AddComponent<SpriteRenderer>());
        PlayerKit.SetField(relic, "spriteOutline", go.AddComponent<SpriteOutline>());
        // Four colours: white for the first three, red for the last.
        PlayerKit.SetField(relic, "rarityColors", new[] { Color.white, Color.white, Color.white, Color.red });
        go.SetActive(true);
        return relic;
    }

    [Fact]
    public void PickingACoinRelicShowsItsTextAndAddsTheCoins()
    {
        // Relic 14 at value 25 shows sprite "relic14". Touching it opens the relic cloud with the
        // coloured name and its text, and holds a decision.
        var player = NewPlayer(g => g.relicNormalValues[14] = 25);
        var relic = NewRelic(14, player.transform.position + Vector3.up * 3);
        Frames(2);
        Assert.Equal("relic14", relic.GetComponent<SpriteRenderer>().sprite.name);
        relic.transform.position = player.transform.position;
        Frames(2);
        Assert.True(gm.relicInfoTextCloud.gameObject.activeSelf);
        Assert.Equal("<color=#9EF05B>" + gm.GetRelicTexts(14)[0] + "</color>\n" + gm.GetRelicTexts(14)[1], gm.relicInfoTextCloud.text.text);
        Assert.True(gm.isMakingDecision);
        Act("Attack").Press();
        Frames(3);
        // Unity's object bool is false once the relic is destroyed. Taking it adds 25 coins and
        // ends the decision.
        Assert.False(relic);
        Assert.Contains(14, run.currentRelics);
        Assert.Equal(25, run.coins);
        Assert.False(gm.isMakingDecision);
        Assert.False(gm.relicInfoTextCloud.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void CursedRelicDrawsANegativeRelicAndTheStripAndPauseListShowThem()
    {
        var player = NewPlayer(g => { g.relicNormalValues[18] = 5; run.runAvailableNegativeRelics = new List<int> { 123 }; g.relicNormalValues[123] = 3; g.relicCursedValues[18] = 10; });
        var relic = NewRelic(18, player.transform.position, true);
        Frames(2);
        Act("Attack").Press();
        Frames(3);
        // Taking cursed relic 18 also adds 123 from the run's available negative list, and the
        // curse count rises to 1.
        Assert.Equal(new[] { 18, 123 }, run.currentRelics);
        Assert.Equal(1, run.currentCurse);
        Assert.Equal(27, gm.playerAttack.maxEnergy); // 20 + the cursed 10 - 3
        Assert.Contains("Cursed", gm.GetRelicTexts(18)[0]);
        Engine.Seconds(0.6f);
        Assert.True(gm.generalInfoTextCloud.gameObject.activeSelf);

        gm.procketRelics.RelicProcked(18);
        gm.procketRelics.RelicProcked(123);
        gm.procketRelics.RelicProcked(18);
        // Procking 18 again moves it to the end: [18], then [18, 123], then [123, 18]. Its cursed
        // sprite shows at index 1.
        Assert.Equal(new[] { 123, 18 }, gm.procketRelics.currentProckedRelics);
        Assert.Equal("cursed18", gm.procketRelics.currentRelicObjects[1].GetComponentInChildren<Image>().sprite.name);

        var menu = PlayerKit.Obj("RelicsContainer");
        // The pause list is wired while inactive. Only relic 18 is unlocked, so relic 123 shows "-
        // -" when hovered.
        menu.SetActive(false);
        var list = menu.AddComponent<RelicsContainer>();
        list.relicContainer = PlayerKit.Obj("Grid", menu.transform);
        list.horizontalLayout = menu.AddComponent<GridLayoutGroup>();
        list.relicPrefab = PlayerKit.Prefab("RelicButton");
        list.relicPrefab.AddComponent<Button>();
        var element = list.relicPrefab.AddComponent<RelicPauseMenuElement>();
        element.relicImage = list.relicPrefab.AddComponent<Image>();
        list.relicInfoBox = PlayerKit.Obj("InfoBox", menu.transform);
        list.infoBox = list.relicInfoBox.AddComponent<Image>();
        list.relicImage = PlayerKit.Obj("Img", menu.transform).AddComponent<Image>();
        list.relicName = PlayerKit.Obj("Name", menu.transform).AddComponent<TextMeshProUGUI>();
        list.relicDescription = PlayerKit.Obj("Desc", menu.transform).AddComponent<TextMeshProUGUI>();
        list.relicFlavour = PlayerKit.Obj("Flavour", menu.transform).AddComponent<TextMeshProUGUI>();
        gm.saveLoad.unlockedRelics[18] = 1;
        menu.SetActive(true);
        Frames(2);
        var shown = list.relicContainer.GetComponentsInChildren<RelicPauseMenuElement>();
        Assert.Equal(new[] { 18, 123 }, shown.Select(e => e.relicID));
        shown[0].Hovering();
        Assert.Equal(gm.GetRelicTexts(18)[0], list.relicName.text);
        shown[1].Hovering();
        Assert.Equal("- -", list.relicDescription.text); // relic 123 not unlocked
        NoErrors();
    }

    [Fact]
    public void BladeMailPulsesItsHitboxAtTheRelicInterval()
    {
        // Relic 72 at value 1. The hitbox starts off, turns on within 80 frames, marks the relic
        // procked, and is off again 0.15 seconds later.
        var player = NewPlayer(g => { run.currentRelics.Add(72); g.relicNormalValues[72] = 1; });
        var mail = PlayerKit.Obj("BladeMail", player.transform).AddComponent<BladeMail>();
        mail.particles = mail.gameObject.AddComponent<ParticleSystem>();
        mail.damageCollider = PlayerKit.Obj("Hit", mail.transform, "PlayerProjectile");
        Frames(1);
        Assert.False(mail.damageCollider.activeSelf);
        Assert.True(Engine.RunUntil(() => mail.damageCollider.activeSelf, 80));
        Assert.Contains(72, gm.procketRelics.currentProckedRelics);
        Engine.Seconds(0.15f);
        Assert.False(mail.damageCollider.activeSelf);
    }

    static PlayerAttack attack0(GameObject p) => p.GetComponent<PlayerAttack>();
}
