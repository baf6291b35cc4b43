// J21, J23, J24 parts of the player in a run that PlayerTests leaves out: player shots, sword strikes, chain lightning and
// muzzles; zombie minions, skill slots, the skill confirm button, the crystal, sword and zap abilities; lava, shields and
// enemy projectiles. The player and its run scene come from PlayerKit; hits go through the stand-in's colliders.
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerAbilityTests : EngineTest
{
    /// <summary>
    /// These shortcuts are expression-bodied, so each access reads GameManager.instance again and
    /// always sees the manager that the latest NewGameManager call left in place. FindObjectOfType
    /// searches the scene on every call and returns null when no active Skills exists.
    /// </summary>
    static GameManager gm => GameManager.instance;
    static RunSettings run => GameManager.instance.runSettings;
    static Skills skills => Object.FindObjectOfType<Skills>();
    static UnityEngine.InputSystem.InputAction Act(string name) => GameManager.instance.playerInput.actions[name];

    /// <summary>
    /// Fixing Random.seed to 7 before the manager is built makes the random draws during setup and
    /// play repeat from run to run. The three arguments go unchanged to PlayerKit.CreatePlayer.
    /// </summary>
    GameObject NewPlayer(System.Action<GameManager> runSetup = null, int outfit = 0, System.Action<GameObject> playerSetup = null)
    {
        Random.seed = 7;
        NewGameManager();
        return PlayerKit.CreatePlayer(GameManager.instance, runSetup, outfit, playerSetup);
    }

    /// <summary>An enemy that has finished its spawn (StartCall lists it as alive).</summary>
    static EnemyBase Enemy(Vector3 at, float hp = 1000)
    {
        // The enemy is added to enemyListAlive by hand so it counts as alive at once. The default
        // 1000 HP is the baseline that the damage assertions subtract from, for example 1000 - 12
        // = 988 in the sword test.
        var enemy = PlayerTests.NewEnemy(at, hp);
        gm.enemyListAlive.Add(enemy);
        return enemy;
    }

    /// <summary>
    /// The collider is solid, not a trigger, and centred on at, with size giving its full width and
    /// height. Wall((5.5, 10), (1, 4)) therefore spans x 5..6 and y 8..12, and its left face at x =
    /// 5 is where the first shot's burst is expected.
    /// </summary>
    static GameObject Wall(Vector3 at, Vector2 size)
    {
        var wall = PlayerKit.Obj("Wall", null, "Wall");
        wall.layer = LayerMask.NameToLayer("Wall");
        wall.AddComponent<BoxCollider2D>().size = size;
        wall.transform.position = at;
        return wall;
    }

    /// <summary>The room's pathfinding object: three grid graphs of the same size, scanned (nodes over a collider on
    /// the obstacle layers are not walkable).</summary>
    static void Pathfinding(params string[] obstacles)
    {
        // Each of the three grids is 20 by 20 nodes with a node size of 1. The collision mask
        // comes from the given layer names, so calling with no names gives a mask of 0, and
        // nothing blocks a node. Scan runs last so that the nodes reflect the mask and the
        // colliders already in the scene.
        var astar = PlayerKit.Obj("A*").AddComponent<AstarPath>();
        for (int i = 0; i < 3; i++)
        {
            var graph = (GridGraph)astar.data.AddGraph(typeof(GridGraph));
            graph.SetDimensions(20, 20, 1);
            graph.collision.mask = LayerMask.GetMask(obstacles);
        }
        astar.Scan();
    }

    /// <summary>An enemy shot as the enemies' prefabs hold it: a hit trigger and a solid circle that wakes after 0.125 s.</summary>
    static Projectile EnemyShot(Vector3 at, Vector2 velocity)
    {
        // The object stays inactive while it is built, so the Projectile's Awake and OnEnable are
        // deferred until SetActive(true). By then body2D and circleCollider2D are assigned, along
        // with the velocity and the trigger box.
        var go = PlayerKit.Obj("EnemyShot", null, "EnemyProjectile");
        go.SetActive(false);
        go.transform.position = at;
        var shot = go.AddComponent<Projectile>();
        shot.body2D = go.AddComponent<Rigidbody2D>();
        shot.body2D.gravityScale = 0;
        shot.body2D.velocity = velocity;
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.3f);
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        shot.circleCollider2D = go.AddComponent<CircleCollider2D>();
        shot.circleCollider2D.radius = 0.15f;
        go.SetActive(true);
        return shot;
    }

    /// <summary>Past the skill slots' first-second lockout, the player presses the ability's button.</summary>
    static void UseAbility(string action)
    {
        // Waiting 1.1 s clears the 1 s lockout with a margin. Press goes through the named action
        // of the player's input, as a real button would.
        Engine.Seconds(1.1f);
        Act(action).Press();
    }

    /// <summary>
    /// The match is by name prefix because instantiated copies get "(Clone)" appended to their
    /// names. FindObjectsOfType skips inactive objects, so pooled objects that have been switched
    /// off are not counted.
    /// </summary>
    static GameObject[] Live(string name) =>
        Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name.StartsWith(name)).ToArray();

    // ---- J21 attacks ----

    [Fact]
    public void PlayerShotBurstsOnTheSurfaceItHits()
    {
        NewPlayer();
        var explosion = PlayerKit.Prefab("Explosion");
        // Builds a moving shot on the PlayerProjectileRanged layer, with a 0.25-radius solid
        // circle and gravity off. Every shot shares the same explosion prefab.
        GameObject Shot(Vector3 at, Vector2 velocity)
        {
            var go = PlayerKit.Obj("Shot", null, "PlayerProjectileRanged");
            go.transform.position = at;
            var body = go.AddComponent<Rigidbody2D>();
            body.gravityScale = 0;
            body.velocity = velocity;
            go.AddComponent<CircleCollider2D>().radius = 0.25f;
            go.AddComponent<PlayerProjectile>().explosionPrefab = explosion;
            return go;
        }
        Wall(new Vector3(5.5f, 10), new Vector2(1, 4));
        Wall(new Vector3(-10, 5.5f), new Vector2(4, 1));
        // The shot starts at x 3 and moves at 6 units per second. Its edge reaches the wall face
        // at x 5 after about 0.29 s, so the 0.6 s wait leaves a margin.
        var right = Shot(new Vector3(3, 10), new Vector2(6, 0));
        // The second wall spans y 5..6, so this upward shot meets its bottom face at y = 5, where
        // the normal points down.
        var up = Shot(new Vector3(-10, 3), new Vector2(0, 6));
        Engine.Seconds(0.6f);
        Assert.False(right);
        Assert.False(up);
        var booms = Live("Explosion").Select(g => g.transform).OrderByDescending(t => t.position.x).ToArray();
        Assert.Equal(2, booms.Length);
        // The burst sits on the wall face at x = 5, not at the shot's centre, which is at x 4.75
        // on contact.
        Assert.Equal(new Vector3(5, 10), booms[0].position);
        Assert.Equal(90f, booms[0].eulerAngles.z, 2); // up turned to the wall's normal, pointing left
        Assert.Equal(new Vector3(-10, 5), booms[1].position);
        Assert.Equal(new Vector3(0, 0, 180), booms[1].eulerAngles); // a downward normal turns about z, not x
        NoErrors();
    }

    [Fact]
    public void ChainLightningJumpsFromTheHitEnemyToEnemiesInRange()
    {
        // Relic 106 is put in the run with a normal value of 100 before the player is created.
        var player = NewPlayer(g => { run.currentRelics.Add(106); g.relicNormalValues[106] = 100; });
        var lightning = PlayerKit.Prefab("ChainLightning");
        // The lightning object and its three effect children are built first. They are then handed
        // to playerAttack, which creates the bolt from them.
        var chain = lightning.AddComponent<ChainLightning>();
        chain.mainEffect1 = PlayerKit.Prefab("Effect1", lightning);
        chain.mainEffect2 = PlayerKit.Prefab("Effect2", lightning);
        chain.mainEffect3 = PlayerKit.Prefab("Effect3", lightning);
        gm.playerAttack.chainLightning = lightning;
        // first stands at x 1.2, inside the swing. near is about 4.1 units from first, since
        // sqrt(2.8² + 3²) ≈ 4.10. far is about 18.8 units from first and 16 from near, so no link
        // reaches it.
        var first = Enemy(new Vector3(1.2f, 0));
        var near = Enemy(new Vector3(4, 3));
        var far = Enemy(new Vector3(20, 0));
        Engine.Seconds(0.3f);
        Act("Attack").Press();
        Frames(4);
        var bolt = Object.FindObjectOfType<ChainLightning>();
        Assert.Same(first, bolt.firstEnemy);
        Assert.True(first.currentHP < 1000); // the swing itself
        Engine.Seconds(0.4f);
        // near loses exactly 25 HP from the jump, while first's loss is only checked as being
        // below 1000.
        Assert.Equal(975, near.currentHP);
        Assert.Equal(1000, far.currentHP); // more than 6 units from every link
        // The effect children are switched off before the bolt itself disappears about a second
        // later.
        Assert.False(bolt.mainEffect1.activeSelf);
        Engine.Seconds(1f);
        Assert.False(bolt);
        NoErrors();
    }

    [Fact]
    public void ExpiredCrystalLeavesAPooledMuzzleThatGoesBackToThePool()
    {
        NewPlayer();
        // The crystal starts at y 5 and moves at 5 units per second for 2 s, so it runs out at 5 +
        // 5·2 = 15, where the muzzle appears.
        skills.ShootPower2Fireball(new Vector3(0, 5), Vector3.up);
        Engine.Seconds(2.2f);
        var muzzle = Object.FindObjectOfType<PlayerMuzzle>();
        Assert.Equal(15f, muzzle.transform.position.y, 0); // where the 2 s shot ran out
        muzzle.DestroyDelay(); // the muzzle animation's last frame
        Assert.False(muzzle.gameObject.activeSelf);
        skills.ShootPower2Fireball(new Vector3(0, -5), Vector3.down);
        Engine.Seconds(2.2f);
        // The same instance comes back for the second shot, which shows that the deactivated
        // muzzle was reused rather than replaced. It now sits at -5 - 5·2 = -15.
        Assert.Same(muzzle, Object.FindObjectOfType<PlayerMuzzle>());
        Assert.Equal(-15f, muzzle.transform.position.y, 0);
        NoErrors();
    }

    // ---- J23 abilities ----

    static GameObject ZombiePrefab()
    {
        // The bite is a kinematic body with a trigger circle on the PlayerProjectile layer, so it
        // registers overlaps without pushing anything. It starts inactive and deals 10 damage per
        // hit.
        var go = PlayerKit.Prefab("Zombie");
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        var body = go.AddComponent<CircleCollider2D>();
        body.isTrigger = true;
        body.radius = 0.3f;
        var zombie = go.AddComponent<PlayerZombie>();
        zombie.myAnim = go.AddComponent<Animator>();
        zombie.sprite = go.AddComponent<SpriteRenderer>();
        zombie.aiPath = go.AddComponent<AIPath>();
        zombie.aiPath.maxSpeed = 4;
        zombie.destinationSetter = go.AddComponent<AIDestinationSetter>();
        zombie.sortingControl = go.AddComponent<SortingLayerControll>();
        zombie.biteCollider = PlayerKit.Prefab("Bite", go, "PlayerProjectile");
        zombie.biteCollider.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        zombie.biteCollider.AddComponent<CircleCollider2D>().isTrigger = true;
        zombie.zombieDamage = zombie.biteCollider.AddComponent<PlayerDamage>();
        zombie.zombieDamage.damage = 10;
        zombie.biteCollider.SetActive(false);
        return go;
    }

    [Fact]
    public void ZombieAbilitySpawnsMinionsThatChaseLatchOnAndBite()
    {
        var player = NewPlayer();
        Pathfinding();
        // The zombie prefab must be set on Skills before the ability is used, because the ability
        // summons copies of it.
        skills.zombie = ZombiePrefab();
        var enemy = Enemy(new Vector3(4, 0));
        UseAbility("Ability 1");
        Engine.Seconds(1f);
        var zombies = Object.FindObjectsOfType<PlayerZombie>();
        Assert.Equal(4, zombies.Length);
        Assert.Equal(15, run.currentEnergy);
        Assert.Equal(4, gm.saveLoad.allStatsCounter[49]);
        // Sorting both sides by instance ID compares the spawned zombies and the tracked list as
        // sets, whatever their order.
        Assert.Equal(zombies.OrderBy(z => z.GetInstanceID()), skills.currentZombiesList.OrderBy(z => z.GetInstanceID()));
        Assert.All(zombies, z =>
        {
            // Abs is needed because % keeps the sign for negative x; -2.5 % 1 is -0.5.
            Assert.Equal(0.5f, Mathf.Abs(z.transform.position.x % 1), 3); // on a node centre
            Assert.InRange(Vector2.Distance(z.transform.position, player.transform.position), 0.7f, 4.95f);
        });

        // 1000 - 920 = 80, which is four zombies × two bites × 10 damage.
        Assert.True(Engine.RunUntil(() => enemy.currentHP <= 920, 400)); // two bites each
        Assert.True(Engine.RunUntil(() => skills.currentZombiesList.Count == 0, 120));
        Assert.All(zombies, z =>
        {
            Assert.Null(z.transform.parent); // dropped off after biting
            Assert.False(z.GetComponent<Collider2D>().enabled);
            Assert.InRange(Vector2.Distance(z.transform.position, enemy.transform.position), 0.2f, 1.2f);
        });
        Assert.All(zombies, z => Assert.Equal(3, z.myAnim.GetInteger("ActionNum")));
        NoErrors();
    }

    [Fact]
    public void ZombieIdlesWithoutEnemiesAndDiesToAnEnemyProjectile()
    {
        NewPlayer();
        Pathfinding();
        skills.zombie = ZombiePrefab();
        // Spawns a zombie with no enemy registered, so it has nothing to chase.
        skills.SpawnZombie(new Vector3(3.5f, 3.5f), false);
        Engine.Seconds(1.5f);
        var zombie = Object.FindObjectOfType<PlayerZombie>();
        Assert.Equal(-1, zombie.myAnim.GetInteger("ActionNum"));
        Assert.False(zombie.aiPath.enabled);
        Assert.Contains(zombie, skills.currentZombiesList);

        // The arrow has only a trigger box and no Rigidbody2D. The trigger pair still registers
        // because the zombie carries a Rigidbody2D.
        var arrow = PlayerKit.Obj("Arrow", null, "EnemyProjectile");
        arrow.AddComponent<BoxCollider2D>().isTrigger = true;
        arrow.transform.position = zombie.transform.position;
        Frames(3);
        // Within three frames the zombie has switched to action 4 and left the tracked list. The
        // object itself is gone after about another second.
        Assert.Equal(4, zombie.myAnim.GetInteger("ActionNum"));
        Assert.DoesNotContain(zombie, skills.currentZombiesList);
        Engine.Seconds(1.1f);
        Assert.False(zombie);
        NoErrors();
    }

    [Fact]
    public void SkillSlotShowsOnlyForItsGemAndSummonsTwoZombiesWithACooldown()
    {
        NewPlayer(g => run.equipedGems[0] = 1);
        Pathfinding();
        var zombie = ZombiePrefab();
        // Each slot is parented under the Canvas. Its sprites carry distinct names so the
        // assertions can tell which array index was applied. onClick is wired to UseSkill by hand.
        SkillSlot Slot(int skillNum)
        {
            var go = PlayerKit.Obj("SkillSlot" + skillNum, GameObject.Find("Canvas").transform);
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            var slot = go.AddComponent<SkillSlot>();
            slot.skillNum = skillNum;
            slot.zombie = zombie;
            slot.cooldownImage = PlayerKit.Obj("Cooldown", go.transform).AddComponent<Image>();
            slot.spritesBase = new[] { new Sprite { name = "base0" }, new Sprite { name = "base1" } };
            slot.spritesPressed = new[] { new Sprite { name = "pressed0" }, new Sprite { name = "pressed1" } };
            button.onClick.AddListener(slot.UseSkill);
            return slot;
        }
        var summon = Slot(0);
        var other = Slot(1);
        Frames(2);
        Assert.True(summon.gameObject.activeSelf); // gem 1 equipped
        Assert.False(other.gameObject.activeSelf); // gem 2 is not
        var button = summon.GetComponent<Button>();
        Assert.Equal("base0", summon.GetComponent<Image>().sprite.name);
        Assert.Equal("pressed0", button.spriteState.pressedSprite.name);

        // UnityEvent.Invoke calls the listener directly, whether or not the button is
        // interactable.
        button.onClick.Invoke();
        Frames(2);
        Assert.False(button.interactable);
        Assert.Equal(-1, gm.playerAttack.myAnim.GetInteger("ActionNum"));
        Assert.Empty(Object.FindObjectsOfType<PlayerZombie>());
        // No zombie exists two frames after the press. The two appear within the next 0.7 s.
        Engine.Seconds(0.7f);
        Assert.Equal(2, Object.FindObjectsOfType<PlayerZombie>().Length);
        Engine.Seconds(2f);
        // About 2.7 s have passed of the 10 s cooldown, so the fill is near 1 - 0.27 = 0.73.
        Assert.InRange(summon.cooldownImage.fillAmount, 0.65f, 0.75f); // 10 s cooldown
        // Adding 7.5 s brings the total past 10 s, so the button is interactable again and the
        // fill is at or below 0.
        Engine.Seconds(7.5f);
        Assert.True(button.interactable);
        Assert.True(summon.cooldownImage.fillAmount <= 0);
        NoErrors();
    }

    [Fact]
    public void SkillConfirmButtonFollowsTheAimingPlayerOnScreen()
    {
        var player = NewPlayer(g => run.equipedGems[0] = 0);
        var confirm = gm.skillCOnfirmButton;
        Assert.False(confirm.gameObject.activeSelf);
        UseAbility("Ability 2"); // the rolling ability waits for a confirm
        Frames(2);
        Assert.True(confirm.gameObject.activeSelf);
        Assert.Same(player, confirm.target);
        // Gives the offset between the confirm button and the player's screen point, both in
        // screen space.
        Vector3 Gap() => confirm.rectTransform.position - Camera.main.WorldToScreenPoint(player.transform.position);
        Assert.True(Gap().magnitude < 1);

        player.transform.position += new Vector3(2, 1);
        float before = Gap().magnitude;
        Frames(3);
        // After three frames the gap has shrunk by at least 1% but is still over a pixel, which
        // shows easing rather than a jump.
        Assert.InRange(Gap().magnitude, 1, before * 0.99f); // eases toward it
        // With dontLerp set, a single frame brings the button onto the player.
        confirm.dontLerp = true;
        Frames(1);
        Assert.True(Gap().magnitude < 0.01f);
        Engine.Seconds(0.2f);
        Act("Attack").Press();
        Frames(2);
        Assert.False(confirm.gameObject.activeSelf);
        NoErrors();
    }

    /// <summary>The pooler's crystal prefab (the pool copies it on the first shot).</summary>
    static LightCrystalProjectile CrystalPrefab() => (LightCrystalProjectile)typeof(Pooler)
        .GetField("crystalPlayerProjectile", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Pooler.instance);

    [Fact]
    public void CrystalAbilityFiresARingOfShotsThatHitEnemiesAndExpireIntoMuzzles()
    {
        NewPlayer(g => run.equipedGems[0] = 1);
        var enemy = Enemy(new Vector3(2, 0));
        UseAbility("Ability 2");
        Engine.Seconds(0.35f);
        var shots = Object.FindObjectsOfType<LightCrystalProjectile>();
        Assert.Equal(16, shots.Length);
        Assert.All(shots, s => Assert.Equal(5f, s.body2D.velocity.magnitude, 3));
        // The crystal ability leaves 12 energy, where the zombie ability left 15.
        Assert.Equal(12, run.currentEnergy);
        Engine.Seconds(0.6f);
        // Each hit takes 5 HP, so the hit count is worked back from the HP lost; 990 HP left gives
        // 2 hits. The next assertion confirms that the loss is an exact multiple of 5.
        int hits = (int)(1000 - enemy.currentHP) / 5;
        Assert.InRange(hits, 1, 4);
        Assert.Equal(1000 - hits * 5, enemy.currentHP);
        Assert.Equal(16 - hits, Object.FindObjectsOfType<LightCrystalProjectile>().Length); // the hits went back to the pool
        Engine.Seconds(1.5f);
        Assert.Empty(Object.FindObjectsOfType<LightCrystalProjectile>());
        // Each crystal that did not hit turns into exactly one muzzle when it expires.
        Assert.Equal(16 - hits, Object.FindObjectsOfType<PlayerMuzzle>().Length);
        NoErrors();
    }

    [Fact]
    public void CrystalBouncesOffWallsWithItsUpgradeAndBurstsOnThemWithout()
    {
        NewPlayer(g => { run.equipedGems[0] = 1; run.equipedGems[2] = 0; });
        // The crystal is changed to bounce, and is given its burst and a solid collider, before
        // any shot copies it.
        var prefab = CrystalPrefab();
        prefab.doesBounce = true;
        prefab.explosionPrefab = PlayerKit.Prefab("Explosion");
        prefab.damageColliderSolid = PlayerKit.Prefab("Solid", prefab.gameObject).AddComponent<CircleCollider2D>();
        prefab.damageColliderSolid.radius = 0.2f;
        // The wall spans x 3..4. A shot from x 1 moving right at 5 units per second reaches the
        // face at x 3 after about 0.4 s.
        Wall(new Vector3(3.5f, 0), new Vector2(1, 20));
        skills.ShootPower2Fireball(new Vector3(1, 2), Vector3.right);
        var shot = Object.FindObjectOfType<LightCrystalProjectile>();
        Engine.Seconds(0.6f);
        // After 0.6 s the first shot has rebounded and moves left at the same speed of 5.
        Assert.Equal(new Vector2(-5, 0), shot.body2D.velocity);
        Assert.True(shot.gameObject.activeSelf);

        // The second shot fires with gem slot 2 at -1 while the crystal's doesBounce is still
        // true. The assertions that follow show that this shot burst on the wall face.
        run.equipedGems[2] = -1;
        skills.ShootPower2Fireball(new Vector3(1, -2), Vector3.right);
        Engine.Seconds(0.6f);
        var muzzle = Object.FindObjectOfType<PlayerMuzzle>();
        // The muzzle sits on the wall face at (3, -2), and like the player-shot burst it is turned
        // to 90 degrees.
        Assert.Equal(new Vector3(3, -2), muzzle.transform.position);
        Assert.Equal(90f, muzzle.transform.eulerAngles.z, 2);
        Assert.Single(Object.FindObjectsOfType<LightCrystalProjectile>()); // only the bouncing one flies on
        NoErrors();
    }

    [Fact]
    public void SwordAbilityStrikesAlongTheAimShortOfTheWall()
    {
        // Gem 2 goes in slot 0. Relics 130 and 132 are added, with 130's value set to 20.
        NewPlayer(g => { run.equipedGems[0] = 2; run.currentRelics.AddRange(new[] { 130, 132 }); g.relicNormalValues[130] = 20; });
        var sword = PlayerKit.Prefab("SwordHit");
        var strike = sword.AddComponent<SwordStrikeSword>();
        strike.isPlayerSwordStrike = true;
        var hit = PlayerKit.Prefab("Hit", sword, "PlayerProjectile");
        hit.AddComponent<BoxCollider2D>().isTrigger = true;
        strike.damage = hit.AddComponent<PlayerDamage>();
        strike.damage.damage = 10;
        skills.swordHit = sword;
        // wallLayer is what stops the row of strikes short of the wall, which spans x 9..10.
        skills.wallLayer = LayerMask.GetMask("Wall");
        gm.playerAbilityExplosion = PlayerKit.Prefab("AbilityExplosion");
        Wall(new Vector3(9.5f, 0), new Vector2(1, 20));
        var enemy = Enemy(new Vector3(3, -0.75f));
        UseAbility("Ability 2");
        Engine.Seconds(0.6f);
        var swords = Object.FindObjectsOfType<SwordStrikeSword>().OrderBy(s => s.transform.position.x).ToArray();
        // 2.5 steps of the aim (clamped to 1.2 long); a third would stand in the wall.
        Assert.Equal(new[] { 3f, 6f }, swords.Select(s => Mathf.Round(s.transform.position.x * 100) / 100));
        Assert.All(swords, s => Assert.Equal(-0.75f, s.transform.position.y, 3));
        Assert.Equal(12, run.currentEnergy);
        // The strike's base damage is 10, and 10 × 1.2 = 12, so 1000 - 12 = 988.
        Assert.Equal(988, enemy.currentHP); // relic 130: +20%

        swords[0].DestroySelf(); // the strike animation's end; relic 132 bursts it
        Engine.Seconds(0.5f);
        // DestroySelf is called directly on the first strike. Three AbilityExplosion objects
        // follow and the strike itself is gone.
        Assert.Equal(3, Live("AbilityExplosion").Length);
        Assert.False(swords[0]);
        NoErrors();
    }

    [Fact]
    public void StrikeEndRemovesTelegraphsButKeepsPlayerStrikesWithoutTheClusterRelic()
    {
        NewPlayer();
        // The player's strike is built with a PlayerDamage but no cluster relic in the run. The
        // telegraph has only an Animator.
        var player = PlayerKit.Obj("PlayerStrike").AddComponent<SwordStrikeSword>();
        player.isPlayerSwordStrike = true;
        player.damage = player.gameObject.AddComponent<PlayerDamage>();
        var telegraph = PlayerKit.Obj("Telegraph").AddComponent<SwordStrikeSword>();
        telegraph.isBossTelegarph = true;
        telegraph.myAnim = telegraph.gameObject.AddComponent<Animator>();
        Frames(2);
        // After two frames the telegraph's animator is already at action 1.
        Assert.Equal(1, telegraph.myAnim.GetInteger("ActionNum"));
        player.DestroySelf();
        telegraph.DestroySelf();
        Frames(2);
        // DestroySelf leaves the player's strike in the scene but removes the telegraph.
        Assert.True(player);
        Assert.False(telegraph);
        NoErrors();
    }

    [Fact]
    public void ZapAftershocksCarryTheMagicRelicsIntoTheirHitbox()
    {
        // Relics 99, 100 and 232 are added, with 232's value set to 25, and outfit 1 is chosen.
        NewPlayer(g => { run.currentRelics.AddRange(new[] { 99, 100, 232 }); g.relicNormalValues[232] = 25; }, 1);
        var shock = PlayerKit.Prefab("AfterShock");
        var hit = PlayerKit.Prefab("Hit", shock, "PlayerProjectile");
        hit.AddComponent<CircleCollider2D>().isTrigger = true;
        var zap = hit.AddComponent<ZapDamageCollider>();
        zap.playerDamage = hit.AddComponent<PlayerDamage>();
        zap.playerDamage.damage = 4;
        gm.playerAttack.chainLightningAfterShock = shock;
        var enemy = Enemy(new Vector3(-1.05f, 0)); // behind the zap's start, out of an unscaled shock's reach
        UseAbility("Ability 1");
        Engine.Seconds(0.5f);
        // No shock exists at 0.5 s. Between 3 and 7 shocks are alive by 1.3 s.
        Assert.Empty(Object.FindObjectsOfType<ZapDamageCollider>());
        Engine.Seconds(0.8f);
        var shocks = Object.FindObjectsOfType<ZapDamageCollider>();
        Assert.InRange(shocks.Length, 3, 7);
        // Every shock's parent is scaled to 1.25. The enemy, placed out of an unscaled shock's
        // reach, still loses HP, which shows that the scale reaches the hitbox.
        Assert.All(shocks, s => Assert.Equal(new Vector3(1.25f, 1.25f, 1), s.transform.parent.localScale));
        Assert.Equal(new List<int> { 0, 1, 2 }, shocks[0].playerDamage.damageID);
        Assert.True(enemy.currentHP < 1000);
        NoErrors();
    }

    // ---- J24 player health ----

    [Fact]
    public void FallingInLavaCostsAHeartAndRespawnsOnWalkableGround()
    {
        // The lava is a 3 by 3 trigger centred on the origin, where the player starts, so the
        // player is inside it from the first frame.
        var player = NewPlayer();
        var lava = PlayerKit.Obj("Lava", null, "Lava");
        lava.layer = LayerMask.NameToLayer("Lava");
        lava.AddComponent<BoxCollider2D>().size = new Vector2(3, 3);
        lava.GetComponent<BoxCollider2D>().isTrigger = true;
        // Passing "Lava" marks the nodes over the lava as unwalkable. The respawn therefore lands
        // outside the square, with |x| or |y| above 1.5.
        Pathfinding("Lava");
        var feet = player.transform.Find("PlayerGround").GetComponent<BoxCollider2D>();
        var health = gm.playerHealth;
        Frames(3);
        Assert.Equal(5, run.playerHealthHolder);
        Assert.False(health.myAnim.enabled); // falling
        Assert.False(feet.isTrigger); // the feet turn solid against the lava
        Assert.False(gm.playerAttack.canMove);
        // By 1.4 s the player has respawned, and the animator is running again.
        Engine.Seconds(1.4f);
        Assert.True(health.myAnim.enabled);
        Assert.True(health.isDamaged); // invincible after the respawn
        Assert.Equal(5, run.playerHealthHolder);
        Assert.True(Mathf.Abs(player.transform.position.x) > 1.5f || Mathf.Abs(player.transform.position.y) > 1.5f);
        Assert.NotEmpty(Live("BurnDust"));
        // About 0.3 s later the feet are a trigger again.
        Engine.Seconds(0.3f);
        Assert.True(feet.isTrigger);
        NoErrors();
    }

    [Fact]
    public void EnemyShotTakesAHeartKnocksThePlayerBackAndIsSpent()
    {
        var player = NewPlayer();
        // The shot starts 2.5 units to the right and moves left at 5 units per second, so it
        // reaches the player within the 0.5 s wait.
        var shot = EnemyShot(new Vector3(2.5f, 0), new Vector2(-5, 0));
        Engine.Seconds(0.5f);
        Assert.Equal(5, run.playerHealthHolder);
        // The shot is only deactivated, not destroyed. The player's leftward velocity follows the
        // shot's direction.
        Assert.False(shot.gameObject.activeSelf);
        Assert.True(player.GetComponent<Rigidbody2D>().velocity.x < 0);
        Assert.True(gm.playerHealth.isDamaged);
        NoErrors();
    }

    [Fact]
    public void ShieldRelicSpawnsShieldsThatFollowThePlayerAndStopEnemyShots()
    {
        GameObject Shield()
        {
            // The orbit child sits one unit to the right of the shield. The inner shield's 0.5 by
            // 0.5 box is what the enemy shot runs into.
            var shield = PlayerKit.Prefab("WoodenShield");
            var follow = shield.AddComponent<PlayerShield>();
            follow.innerObjectToFollow = PlayerKit.Prefab("Orbit", shield);
            follow.innerObjectToFollow.transform.localPosition = Vector3.right;
            follow.innerShieldPrefab = PlayerKit.Prefab("InnerShield");
            follow.innerShieldPrefab.AddComponent<PlayerShieldInner>();
            follow.innerShieldPrefab.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            return shield;
        }
        // The shield prefab is set through playerSetup because one shield already exists when
        // NewPlayer returns.
        var player = NewPlayer(g => { run.currentRelics.Add(171); g.relicNormalValues[171] = 2; }, 0,
            p => p.GetComponent<PlayerAttack>().woodenShieldPrefab = Shield());
        Assert.Single(Object.FindObjectsOfType<PlayerShield>());
        // A second shield appears within 1.6 s.
        Engine.Seconds(1.6f);
        Assert.Equal(2, Object.FindObjectsOfType<PlayerShield>().Length);
        player.transform.position = new Vector3(-3, 2);
        Frames(2);
        // Each shield snaps to the player's new position within two frames.
        Assert.All(Object.FindObjectsOfType<PlayerShield>(), s => Assert.Equal(player.transform.position, s.transform.position));
        var inner = Object.FindObjectsOfType<PlayerShieldInner>();
        Assert.Equal(2, inner.Length);
        // Each inner shield sits at the player's position plus the orbit's offset: (-3, 2) + (1,
        // 0) = (-2, 2).
        Assert.All(inner, s => Assert.Equal(new Vector3(-2, 2), s.transform.position));

        // The shot starts at x 0 and moves left toward the player at x -3. The inner shields' box
        // spans x -2.25..-1.75, so the shot is stopped before it reaches the player.
        var shot = EnemyShot(new Vector3(0, 2), new Vector2(-5, 0));
        Engine.Seconds(0.6f);
        Assert.False(shot.gameObject.activeSelf);
        Assert.True(shot.transform.position.x > -2);
        Assert.Equal(6, run.playerHealthHolder);
        NoErrors();
    }
}
