// J47-J49: the floor-three and floor-four enemies and the special ones spawn through the floor's spawner, attack (animation
// events called where the clip would) and die from a player hitbox through EnemyBase's triggers, counted per type and looted.
// The room and the enemy prefabs come from EnemyTests' helpers.
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using Xunit;
using static EnemyTests;
using Object = UnityEngine.Object;

/// <summary>
/// Each test builds its room and enemy prefabs in code and hands the prefabs to the game manager's
/// per-type slots. It then steps the engine by frames or seconds and checks counters, animator
/// integers, bodies and materials along the way.
/// </summary>
public class EnemyFloorTests : EngineTest
{
    /// <summary>
    /// Read anew from the static instance on every use, so it always refers to the manager the
    /// current test's room set up.
    /// </summary>
    static GameManager gm => GameManager.instance;
    /// <summary>
    /// Looked up by name on every access; if no object named Player exists, Find returns null and
    /// reading .transform throws.
    /// </summary>
    static Transform Player => GameObject.Find("Player").transform;
    static Transform Ground => GameObject.Find("PlayerGround").transform;

    /// <summary>
    /// Unity names instantiated copies with a "(Clone)" suffix, so only live shots are listed and
    /// the prefab itself is left out; the order of the list is not relied on anywhere.
    /// </summary>
    static List<Rigidbody2D> Bodies(string name) => Object.FindObjectsOfType<Rigidbody2D>().Where(b => b.name == name + "(Clone)").ToList();
    /// <summary>
    /// The clamp keeps Acos from returning NaN when rounding pushes the dot product just past ±1.
    /// For example, (1,0) and (0,1) give a dot of 0, acos 0 = π/2, and 90 degrees. A zero vector
    /// normalizes to zero and so reads as 90 degrees.
    /// </summary>
    static float Angle(Vector2 a, Vector2 b) => (float)(System.Math.Acos(Mathf.Clamp(Vector2.Dot(a.normalized, b.normalized), -1f, 1f)) * 180 / System.Math.PI);
    /// <summary>
    /// The casts to Vector2 drop any z difference. A dot above 0.98 between the unit vectors means
    /// the velocity points within about 11.5 degrees of the line from the source to the target
    /// (acos 0.98 ≈ 11.48°).
    /// </summary>
    static bool AimedAt(Vector2 velocity, Vector3 from, Vector3 to) => Vector2.Dot(velocity.normalized, ((Vector2)(to - from)).normalized) > 0.98f;

    /// <summary>A flying enemy shot with the Projectile script, removed when it is put away (arrows, bullets, cards).</summary>
    static Projectile EnemyShot(string name)
    {
        // Shot supplies the body and collider that the next lines look up with GetComponent.
        var go = Shot(name);
        // The tag marks the shot as an enemy's, the kind the player's hitbox and body react to in
        // the shot tests below.
        go.tag = "EnemyProjectile";
        var p = go.AddComponent<Projectile>();
        p.destroyOnDisable = true;
        p.body2D = go.GetComponent<Rigidbody2D>();
        p.circleCollider2D = go.GetComponent<CircleCollider2D>();
        return p;
    }

    /// <summary>
    /// Lays BulletDungeon4 over an enemy shot and shares that shot's Rigidbody2D and Projectile
    /// with it. The split test fades its colour alpha, so it also gets its own SpriteRenderer.
    /// </summary>
    static BulletDungeon4 Bullet(string name)
    {
        var p = EnemyShot(name);
        var b = p.gameObject.AddComponent<BulletDungeon4>();
        b.body2D = p.body2D;
        b.projectile = p;
        b.sprite = p.gameObject.AddComponent<SpriteRenderer>();
        return b;
    }

    /// <summary>
    /// Takes the per-type kill counter's index and checks that one Kill raises that counter by
    /// exactly one. It also checks that the enemy has moved from the alive list to the dying list
    /// and that an XP orb exists.
    /// </summary>
    static void Killed(EnemyBase e, int stat)
    {
        int before = gm.saveLoad.allStatsCounter[stat];
        Kill(e);
        Assert.Equal(before + 1, gm.saveLoad.allStatsCounter[stat]);
        Assert.Contains(e, gm.enemyListIsDying);                    // through EnemyDeadDelay
        Assert.DoesNotContain(e, gm.enemyListAlive);
        Assert.True(XpOrbs > 0);                                     // its loot
    }

    // =====================================================================================================
    // J47 floor 3

    /// <summary>The frost warrior with its crystal-sighting trigger as a child.</summary>
    static FrostWarrior WarriorPrefab()
    {
        var warrior = EnemyPrefab<FrostWarrior>("FrostWarrior", 8, 60);
        // Keeps the starting material so the charge can later be undone; the warrior test checks
        // for it by name once the charge wears off.
        warrior.baseMaterial = warrior.sprite.material;
        // Renderer.material hands back an instance whose name gains an " (Instance)" suffix, which
        // is why the tests match the "Charged" prefix with StartsWith rather than Equal.
        warrior.chargedMaterial = new Material { name = "Charged" };
        // The sight trigger lives on a child, so its radius of 4 stands apart from the body's own
        // collider. The crystals in these tests are placed 2 or 3 units from the warrior, inside
        // that radius.
        var detector = Child(warrior.gameObject, "PillarDetector");
        warrior.icePillarDetector = detector.AddComponent<IcePillarDetector>();
        warrior.icePillarDetector.frostWarrior = warrior;
        var sight = detector.AddComponent<CircleCollider2D>();
        sight.isTrigger = true;
        sight.radius = 4;
        return warrior;
    }

    static IceCrystal Crystal(Vector3 at) => Object.Instantiate(IceCrystalPrefab(), at, Quaternion.identity).GetComponent<IceCrystal>();

    [Fact]
    public void FloorThreeEnemiesSpawnAttackAndDie()
    {
        Room(floor: 3);
        // The spawner takes enemies from these manager slots, so each prefab must be assigned
        // before the matching Spawn call.
        gm.frostWarrior = WarriorPrefab().gameObject;
        var archerPrefab = EnemyPrefab<FrostArcher>("FrostArcher", 9, 40, attackDistance: 30);
        archerPrefab.enemyType = EnemyBase.EnemyType.Ranged;
        archerPrefab.randomPosition = Marker("FrostArcherSpot");
        archerPrefab.arrowPrefab = Shot("FrostArrow");
        archerPrefab.arrowSpawnPosition = Point(archerPrefab, "Bow", new Vector3(0, 0.5f, 0));
        // The same crystal prefab is reused below to place crystals by hand for the warrior and
        // the paladin.
        archerPrefab.frostPillar = IceCrystalPrefab();
        gm.frostArcher = archerPrefab.gameObject;
        var paladinPrefab = EnemyPrefab<FrostPaladin>("FrostPaladin", 10, 80, attackDistance: 8);
        paladinPrefab.randomPosition = Marker("FrostPaladinSpot");
        paladinPrefab.snowballPrefab = Shot("FrostPaladinBall");
        paladinPrefab.snowballPrefab.AddComponent<FrostPaladinBall>().frostExplosion = Effect("FrostExplosion");
        gm.frostPaladin = paladinPrefab.gameObject;
        var magePrefab = EnemyPrefab<FrostMage>("FrostMage", 11, 40);
        magePrefab.enemyType = EnemyBase.EnemyType.Caster;
        magePrefab.randomPosition = Marker("FrostMageSpot");
        magePrefab.icePillar = IceCrystalPrefab();
        gm.frostMage = magePrefab.gameObject;

        // the warrior sights a crystal, walks to it, eats it (the clip's HitPillar) and comes back charged, then dashes
        var warrior = Spawn<FrostWarrior>(1, new Vector3(8, 0, 0));
        // Spawning through the spawner raises the per-type count; Killed later brings it back to
        // zero.
        Assert.Equal(1, gm.frostWarriorCount);
        Engine.Seconds(3.1f);
        // Placed 3 units above the warrior, the crystal falls inside the sight trigger's radius of
        // 4. One frame is enough for the trigger to fire, for the warrior to claim the crystal and
        // for the crystal to be marked as being eaten.
        var crystal = Object.Instantiate(archerPrefab.frostPillar, warrior.transform.position + new Vector3(0, 3, 0), Quaternion.identity).GetComponent<IceCrystal>();
        Frames(1);
        Assert.Same(crystal, warrior.icePillar);
        Assert.True(crystal.isBeingEaten);
        Assert.True(Engine.RunUntil(() => warrior.myAnim.GetInteger("ActionNum") == 5, 120));
        // The warrior has to stop half a unit left of the crystal, checked to two decimal places.
        Assert.Equal(crystal.transform.position.x - 0.5f, warrior.transform.position.x, 2);
        // The crystal breaks only after four HitPillar calls, each followed by one frame. The stat
        // counter at index 58 then reads one.
        for (int i = 0; i < 4; i++) { Call(warrior, "HitPillar"); Frames(1); }   // animation events
        Assert.True(crystal.isDestroyed);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[58]);
        // Nothing removes the broken crystal by itself here, so Delete is called by hand. This
        // also leaves the scene free of crystals for the archer's Single lookup further down.
        Call(crystal, "Delete");                                  // the crystal's clip ends
        Engine.Seconds(0.6f);
        // About 0.6 s after the crystal goes, every sign of the charge must show at once: the
        // enraged flag, 200 HP, the charged material, a max speed of 4.5 and the player's ground
        // as the path target.
        Assert.True(warrior.enraged);
        Assert.Equal(200, warrior.currentHP);
        Assert.StartsWith("Charged", warrior.sprite.material.name);
        Assert.Equal(4.5f, warrior.aiPath.maxSpeed);
        Assert.Same(Ground, warrior.destinationSetter.target);
        Assert.True(Engine.RunUntil(() => warrior.myAnim.GetInteger("ActionNum") == 2, 300));
        // Locks the dash direction; after 0.45 s the velocity must point at the origin, where the
        // player stands.
        warrior.StopDirectionArrowRotationAndSetFinalTarget(1);   // animation event
        Engine.Seconds(0.45f);
        Assert.InRange(warrior.body2D.velocity.magnitude, 8f, 10.001f);   // the clamp spans the z that the crystal gave it
        Assert.True(AimedAt(warrior.body2D.velocity, warrior.transform.position, Vector3.zero));
        Killed(warrior, 26);
        Assert.Equal(0, gm.frostWarriorCount);

        // the archer flashes and looses three arrows (a fan or a burst), and the clip raises a frost pillar where it stands
        var archer = Spawn<FrostArcher>(2, new Vector3(3, 0, 0));
        Assert.True(Engine.RunUntil(() => archer.myAnim.GetInteger("ActionNum") == 2, 400));
        Assert.True(archer.isFlashing);
        Assert.StartsWith("Flash", archer.sprite.material.name);
        // Started by its string name so the coroutine runs on the archer exactly as the event
        // would start it; the 0.6 s wait gives it time to release all three arrows.
        archer.StartCoroutine("ExecuteAttackIEnum");            // animation event
        Engine.Seconds(0.6f);
        var arrows = Bodies("FrostArrow");
        Assert.Equal(3, arrows.Count);
        // Every arrow's speed must lie between the first arrow's speed less 0.01 and 10.001, so
        // all three fly at about the same speed, no faster than 10.
        Assert.All(arrows, a => Assert.InRange(a.velocity.magnitude, arrows[0].velocity.magnitude - 0.01f, 10.001f));   // speed 10, less the z part
        // Only one arrow needs to point at the target, which covers both a fan, where only the
        // centre arrow aims straight, and a burst, where all do.
        Assert.Contains(arrows, a => AimedAt(a.velocity, archer.transform.position, archer.target));
        Call(archer, "SpawnFrostPillar");                         // animation event
        // Single throws unless exactly one crystal exists, so the warrior's crystal must already
        // be gone and the clip must have raised just one pillar.
        var pillar = Object.FindObjectsOfType<IceCrystal>().Single();
        Assert.True(Vector2.Distance(pillar.transform.position, archer.transform.position) < 1f);
        // Removed so the mage's section later counts only the crystals its own cast creates.
        Call(pillar, "Delete");                                   // (its clip, once broken)
        Killed(archer, 27);

        // the paladin throws its ball: it smashes a crystal in its way, grows, and bursts on the wall behind the player
        var paladin = Spawn<FrostPaladin>(3, new Vector3(3, 0, 0));
        Assert.True(Engine.RunUntil(() => paladin.myAnim.GetInteger("ActionNum") == 4, 400));
        Assert.True(paladin.isFlashing);
        // way is the unit direction of the throw; the crystal goes 1.5 units along it and the wall
        // 2 units past the target, so the ball meets both in that order.
        Vector3 from = paladin.transform.position, way = (paladin.target - from).normalized;
        var inTheWay = Object.Instantiate(archerPrefab.frostPillar, from + way * 1.5f, Quaternion.identity).GetComponent<IceCrystal>();
        Wall(paladin.target + way * 2f, new Vector2(1, 1));
        // One frame lets the newly placed crystal and wall colliders register before the ball is
        // thrown.
        Frames(1);
        paladin.StartCoroutine("ExecuteAttackIEnum");           // animation event
        var ball = Bodies("FrostPaladinBall").Single();
        Assert.InRange(ball.velocity.magnitude, 3f, 6.001f);       // speed 6, less the z part when it stands close
        Assert.True(AimedAt(ball.velocity, from, paladin.target));
        // A destroyed Unity object compares equal to null, so !ball turns true once the ball has
        // burst.
        Assert.True(Engine.RunUntil(() => !ball, 200));
        Assert.True(inTheWay.isDestroyed);
        var burst = Object.FindObjectsOfType<GameObject>().Single(g => g.name == "FrostExplosion(Clone)");
        Assert.Equal(1.1f, burst.transform.localScale.y, 3);
        // The absolute value allows the burst to be mirrored on x while its size still has to
        // match the 1.1 on y.
        Assert.Equal(1.1f, Mathf.Abs(burst.transform.localScale.x), 3);
        Killed(paladin, 28);

        // the mage casts (the clip's SpawnPillars) a ring of pillars round the player, then finishes and walks on
        var mage = Spawn<FrostMage>(4, new Vector3(-3, 0, 0));
        Assert.True(Engine.RunUntil(() => mage.myAnim.GetInteger("ActionNum") == 2, 600));
        Assert.False(mage.aiPath.canMove);
        // Crystals already in the scene are noted first so that Except leaves only the pillars
        // this cast creates.
        var standing = Object.FindObjectsOfType<IceCrystal>().ToList();
        Call(mage, "SpawnPillars");                              // animation event
        Engine.Seconds(1f);
        var ring = Object.FindObjectsOfType<IceCrystal>().Except(standing).ToList();
        Assert.True(ring.Count > 3);
        Vector2 centre = gm.GetClosestSMALL(Vector3.zero) + new Vector3(0.5f, 0.5f, 0);   // the cells round the player's node
        // Every pillar must sit between 1.7 and 5.3 units from the centre of the player's cell, so
        // none lands on the player and none lands far away.
        Assert.All(ring, c => Assert.InRange(Vector2.Distance(c.transform.position, centre), 1.7f, 5.3f));
        mage.FinishCast();                                        // animation event
        Assert.False(mage.isMidAttack);
        Assert.True(mage.aiPath.canMove);
        Killed(mage, 29);
        Assert.Equal(0, gm.frostMageCount);
        // Four kills this round: the warrior, the archer, the paladin and the mage, one Killed
        // each.
        Assert.Equal(4, gm.runSettings.enemiesKilledThisRound);
        NoErrors();
    }

    // =====================================================================================================
    // J48 floor 4

    static Goon GoonPrefab()
    {
        var goon = EnemyPrefab<Goon>("Goon", 12, 40, attackDistance: 5);
        goon.bulletSpawnPoint = Point(goon, "Muzzle", new Vector3(0.5f, 0.3f, 0));
        // The bullet is the EnemyShot object itself, so each goon bullet carries the Projectile
        // behaviour and the enemy tag.
        goon.bulletPrefab = EnemyShot("GoonBullet").gameObject;
        return goon;
    }

    static Magician MagicianPrefab()
    {
        var magician = EnemyPrefab<Magician>("Magician", 15, 60);
        magician.enemyType = EnemyBase.EnemyType.Caster;
        magician.randomPosition = Marker("MagicianSpot");
        magician.cardPrefab = EnemyShot("Card").gameObject;
        magician.cardSpawnPosition = Point(magician, "Hand", new Vector3(0.4f, 0.5f, 0)).gameObject;
        var hat = Engine.NewPrefab("MagicianHat");
        // The hat gets its own Animator; the tests read its ActionNum, -99 once a hat is popped.
        hat.AddComponent<MagicianHat>().myAnim = hat.AddComponent<Animator>();
        hat.AddComponent<Rigidbody2D>().isKinematic = true;
        // The trigger collider and kinematic body let the player's hitbox reach the hats, which
        // the tests strike one by one.
        hat.AddComponent<BoxCollider2D>().isTrigger = true;
        magician.hatPrefab = hat;
        return magician;
    }

    [Fact]
    public void FloorFourEnemiesSpawnAttackAndDie()
    {
        Room(floor: 4);
        var goonPrefab = GoonPrefab();
        gm.goon = goonPrefab.gameObject;
        var whipperPrefab = EnemyPrefab<PistolWhipper>("PistolWhipper", 13, 50, attackDistance: 30);
        whipperPrefab.randomPosition = Marker("WhipperSpot");
        whipperPrefab.bulletSpawnPosition = Point(whipperPrefab, "Pistol", new Vector3(0.4f, 0.4f, 0));
        // The whipper fires a BulletDungeon4, so its shot can home in on the player.
        whipperPrefab.bulletPrefab = Bullet("HomingBullet").gameObject;
        gm.pistolWhipper = whipperPrefab.gameObject;
        var coatPrefab = EnemyPrefab<Trenchcoat>("Trenchcoat", 14, 80, attackDistance: 30);
        coatPrefab.randomPosition = Marker("TrenchcoatSpot");
        coatPrefab.bulletPrefab = EnemyShot("CoatBullet").gameObject;
        coatPrefab.bulletSpawnPositions = new[] { Point(coatPrefab, "Coat", new Vector3(0, 0.75f, 0)) };
        // Two goon points, one on each side, match the two goons the coat must call out.
        coatPrefab.goonSpawnPositions = new[] { Point(coatPrefab, "Left", new Vector3(-0.8f, 0, 0)), Point(coatPrefab, "Right", new Vector3(0.8f, 0, 0)) };
        coatPrefab.goonPrefab = goonPrefab.gameObject;
        // Added in code so the coat's draw priority can be read; the spawn-goons event sets it to
        // -20.
        coatPrefab.layerControl = coatPrefab.gameObject.AddComponent<SortingLayerControll>();
        gm.trenchcoat = coatPrefab.gameObject;
        gm.magician = MagicianPrefab().gameObject;

        // the goon walks up, flashes and the clip fires a 60-degree fan of five at the player, then lets it walk again
        var goon = Spawn<Goon>(1, new Vector3(4, 0, 0));
        Assert.Equal(1, gm.goonCount);
        Assert.True(Engine.RunUntil(() => goon.myAnim.GetInteger("ActionNum") == 2, 400));
        Assert.True(goon.isFlashing);
        goon.ShootBullets();                                      // animation event
        var fan = Bodies("GoonBullet");
        Assert.Equal(5, fan.Count);
        // All five bullets share a speed of 26, checked to two decimal places.
        Assert.All(fan, b => Assert.Equal(26f, b.velocity.magnitude, 2));
        Assert.Contains(fan, b => AimedAt(b.velocity, goon.transform.position, goon.target));
        // The largest angle between any two bullets is the width of the fan, so the two outer
        // bullets must be 60 degrees apart, to one decimal place.
        Assert.Equal(60f, fan.Max(a => fan.Max(b => Angle(a.velocity, b.velocity))), 1);
        // Walking resumes only after this call and the 1.1 s that follow; without the call the
        // goon stays put.
        goon.CustomHitFunction();                                  // animation event at the end of the shot
        Engine.Seconds(1.1f);
        Assert.True(goon.aiPath.canMove);
        Killed(goon, 30);
        Assert.Equal(0, gm.goonCount);

        // the pistol whipper shoots a homing bullet that turns after the player and is spent on it, then vanishes and reappears
        var whipper = Spawn<PistolWhipper>(2, new Vector3(4, 1, 0));
        whipper.customDeathFunction.AddListener(whipper.DeathCustom);   // the prefab's death hook
        // The whipper finds the player object itself at spawn, and the homing bullet is expected
        // to take the same object as its target.
        Assert.Same(Player.gameObject, whipper.player);
        Assert.True(Engine.RunUntil(() => whipper.myAnim.GetInteger("ActionNum") == 2, 400));
        Assert.True(whipper.isFlashing);
        Call(whipper, "ShootBullet");                              // animation event
        var bullet = Bodies("HomingBullet").Single();
        Assert.Same(Player.gameObject, bullet.GetComponent<BulletDungeon4>().target);
        Assert.InRange(bullet.velocity.magnitude, 6f, 8.001f);
        Assert.True(AimedAt(bullet.velocity, whipper.bulletSpawnPosition.position, whipper.target));
        // Turning the velocity (x, y) into (-y, x) rotates it 90 degrees to the left, so the
        // player moves square to the bullet's path.
        var aside = new Vector2(-bullet.velocity.y, bullet.velocity.x).normalized;
        Player.position = aside * 1.5f;                            // the player steps aside; the bullet bends after it
        Engine.Seconds(0.2f);
        // Within 0.2 s the bullet must carry more than 0.5 units of speed toward the new side, so
        // it really turns.
        Assert.True(Vector2.Dot(bullet.velocity, aside) > 0.5f);
        Assert.InRange(bullet.velocity.magnitude, 7.5f, 8.001f);     // the turn keeps its speed (less the small z offsets)
        // Puts the player 0.15 s of flight ahead of the bullet so it hits on its current heading;
        // the player is then moved back to the origin for the sections that follow.
        Player.position = bullet.transform.position + (Vector3)bullet.velocity * 0.15f;   // and then walks into it
        Assert.True(Engine.RunUntil(() => !bullet, 30));
        Player.position = Vector3.zero;
        // The spot is remembered so the test can show the whipper turns up somewhere else after
        // vanishing (ActionNum 3).
        Vector3 stood = whipper.transform.position;
        whipper.CustomHitFunction();                               // animation event at the end of the shot
        Engine.Seconds(1.1f);
        Assert.Equal(3, whipper.myAnim.GetInteger("ActionNum"));
        Engine.Seconds(2f);
        Assert.NotEqual(stood, whipper.transform.position);
        Killed(whipper, 31);

        // the trenchcoat sprays twelve bullets round itself and the clip calls out two goons
        var coat = Spawn<Trenchcoat>(3, new Vector3(4, 0, 0));
        Assert.True(Engine.RunUntil(() => coat.myAnim.GetInteger("ActionNum") == 2, 400));
        // The event takes an index into the coat's bullet points, and with only one point 0 is the
        // only valid index.
        Call(coat, "ShootBullets", 0);                             // animation event
        var ring = Bodies("CoatBullet");
        Assert.Equal(12, ring.Count);
        // Every bullet's speed must fall between 14 and 23.
        Assert.All(ring, b => Assert.InRange(b.velocity.magnitude, 13.99f, 23.01f));
        // Each bullet's nearest neighbour must be 30 degrees away, and 12 × 30 = 360, so the
        // twelve make an even full ring.
        Assert.All(ring, a => Assert.Equal(30f, ring.Where(b => b != a).Min(b => Angle(a.velocity, b.velocity)), 1));
        // The goons already in the scene are counted first, and that many are skipped after the
        // call.
        int goons = Object.FindObjectsOfType<Goon>().Length;
        Call(coat, "SpawnGoons");                                  // animation event
        var called = Object.FindObjectsOfType<Goon>().Skip(goons).ToList();
        Assert.Equal(2, called.Count);
        // The called goons start at ActionNum -5 and the coat drops to draw priority -20 while
        // they appear.
        Assert.All(called, g => Assert.Equal(-5, g.GetComponent<Animator>().GetInteger("ActionNum")));
        Assert.Equal(-20, coat.layerControl.priorityNum);
        coat.StartCoroutine("FinishedAttack");                     // animation event
        Assert.True(coat.aiPath.canMove);
        // Once the attack is over, the coat heads back toward its random-position marker.
        Assert.Same(coat.randomPosition.transform, coat.destinationSetter.target);
        Killed(coat, 32);

        // the magician hides, comes up elsewhere with four hats; the player pops them all and it throws cards
        var magician = Spawn<Magician>(4, new Vector3(-4, 2, 0));
        Assert.True(Engine.RunUntil(() => magician.myAnim.GetInteger("ActionNum") == 3, 600));
        // It hides first (ActionNum 3); 3.05 s later it must be up with all four hats out
        // (ActionNum 4).
        Engine.Seconds(3.05f);
        Assert.Equal(4, magician.myAnim.GetInteger("ActionNum"));
        var hats = Object.FindObjectsOfType<MagicianHat>().ToList();
        Assert.Equal(4, hats.Count);
        foreach (var hat in hats) Strike(hat, 5);
        // Every struck hat must switch to ActionNum -99, and within the following 90 the magician
        // moves on to throwing (ActionNum 2) while the hats are removed.
        Assert.All(hats, h => Assert.Equal(-99, h.myAnim.GetInteger("ActionNum")));
        Assert.True(Engine.RunUntil(() => magician.myAnim.GetInteger("ActionNum") == 2, 90));
        Assert.All(hats, h => Assert.False(h));
        Call(magician, "ShootCard");                               // animation event
        var card = Bodies("Card").Single();
        // The card flies at 7 and within 20.5 degrees of the line from the hand to the player.
        Assert.Equal(7f, card.velocity.magnitude, 2);
        Assert.True(Angle(card.velocity, Player.position - magician.cardSpawnPosition.transform.position) <= 20.5f);
        magician.FinishAttack();                                   // animation event
        Assert.False(magician.isMidAttack);
        Killed(magician, 33);
        Assert.Equal(0, gm.magicianCount);
        NoErrors();
    }

    // =====================================================================================================
    // J49 special

    static GameObject ZombiePrefab()
    {
        var go = Engine.NewPrefab("ScarecrowZombie");
        var z = go.AddComponent<EnemyZombie>();
        z.myAnim = go.AddComponent<Animator>();
        z.aiPath = go.AddComponent<AIPath>();
        // With a stop distance of 0.1 the zombie walks right up to the player before it clings.
        z.aiPath.maxSpeed = 3f;
        z.aiPath.endReachedDistance = 0.1f;
        z.destinationSetter = go.AddComponent<AIDestinationSetter>();
        z.body2D = go.AddComponent<Rigidbody2D>();
        var c = go.AddComponent<CircleCollider2D>();
        c.isTrigger = true;
        c.radius = 0.3f;
        return go;
    }

    /// <summary>The scarecrow's zombies as the stairs raise them, listed where the stairs wait for them.</summary>
    static EnemyZombie RaiseZombie(GameObject prefab, Vector3 at)
    {
        var stairs = Object.FindObjectOfType<Stairs>();
        // Creates the list if the stairs have none yet. The stairs are expected to clear their
        // zombie entries once each is done, as the zombie section checks at its end.
        stairs.zombies ??= new List<GameObject>();
        var zombie = Object.Instantiate(prefab, at, Quaternion.identity);
        stairs.zombies.Add(zombie);
        return zombie.GetComponent<EnemyZombie>();
    }

    [Fact]
    public void TreasureGoblinZombiesAndEnemyShotsDoTheirPart()
    {
        Room(floor: 2);
        var goblinPrefab = EnemyPrefab<TreasureGoblin>("TreasureGoblin", 100, 60);
        goblinPrefab.enemyType = EnemyBase.EnemyType.Neutral;
        goblinPrefab.randomPosition = Marker("GoblinSpot");
        goblinPrefab.coinSpawnPosition = Point(goblinPrefab, "Sack", new Vector3(0, 0.3f, 0)).gameObject;
        gm.treasureGoblin = goblinPrefab.gameObject;

        // a goblin that is left alone drops a coin every two seconds and is gone after twelve
        var runner = Object.Instantiate(gm.treasureGoblin, new Vector3(-6, 6, 0), Quaternion.identity).GetComponent<TreasureGoblin>();
        Frames(1);
        Assert.Contains(runner, gm.enemyListAlive);
        Assert.True(runner.isMidAttack);
        Engine.Seconds(4.1f);
        // After 4.1 s two coins have fallen, one at 2 s and one at 4 s.
        Assert.Equal(2, Coins);
        // Both sides are brought down to x and y, so only movement on the plane counts.
        Assert.NotEqual(new Vector3(-6, 6, 0), (Vector3)(Vector2)runner.transform.position);
        Engine.Seconds(8f);
        Assert.False(runner);
        // After 12.1 s in total, coins fall at 2, 4, 6, 8 and 10 s, which makes five; the goblin
        // is gone before a sixth.
        Assert.Equal(5, Coins);
        Assert.DoesNotContain(runner, gm.enemyListAlive);

        // one that is caught dies as a special kill (no regular kill counted) and its clip spills forty coins
        var goblin = Object.Instantiate(gm.treasureGoblin, new Vector3(5, -5, 0), Quaternion.identity).GetComponent<TreasureGoblin>();
        Engine.Seconds(1f);
        // The counter at index 0 is read before the kill and must not change, nor may the round's
        // kill count rise.
        int kills = gm.saveLoad.allStatsCounter[0];
        Killed(goblin, 24);
        Assert.Equal(kills, gm.saveLoad.allStatsCounter[0]);
        Assert.Equal(0, gm.runSettings.enemiesKilledThisRound);
        int coins = Coins;
        goblin.SpawnMuchoCoins();                                  // animation event
        Engine.Seconds(3.2f);
        // Forty more coins must appear within 3.2 s of the event.
        Assert.Equal(coins + 40, Coins);

        // zombies: one walks to the player, clings and bites, then lets go; one is cut down by the player's swing
        var zombiePrefab = ZombiePrefab();
        var biter = RaiseZombie(zombiePrefab, new Vector3(3, 0, 0));
        var victim = RaiseZombie(zombiePrefab, new Vector3(-3, 3, 0));
        Engine.Seconds(1f);
        // After 1 s the biter has not moved from x = 3.
        Assert.Equal(3f, biter.transform.position.x, 2);             // it rises first
        Assert.True(Engine.RunUntil(() => biter.myAnim.GetInteger("ActionNum") == 2, 120));
        // While clinging, the biter is parented to the player and its body is taken out of the
        // simulation, so it rides along with the player.
        Assert.Same(Player, biter.transform.parent);
        Assert.False(biter.body2D.simulated);
        Strike(victim, 1);
        // ActionNum 4 follows the strike at once, and 1.6 s later the zombie is destroyed.
        Assert.Equal(4, victim.myAnim.GetInteger("ActionNum"));
        Engine.Seconds(1.6f);
        // Once the bite ends it lets go: the biter loses its parent and its collider is switched
        // off.
        Assert.Equal(3, biter.myAnim.GetInteger("ActionNum"));
        Assert.Null(biter.transform.parent);
        Assert.False(biter.GetComponent<Collider2D>().enabled);
        Assert.False(victim);
        Assert.Empty(Object.FindObjectOfType<Stairs>().zombies);

        // an enemy shot: harmless to the player's swing unless it is a parry (damage ID 16), put away on the player
        var shotPrefab = EnemyShot("Fireball");
        var passed = Object.Instantiate(shotPrefab.gameObject, new Vector3(-4, -4, 0), Quaternion.identity).GetComponent<Projectile>();
        var parried = Object.Instantiate(shotPrefab.gameObject, new Vector3(4, -4, 0), Quaternion.identity).GetComponent<Projectile>();
        var flying = Object.Instantiate(shotPrefab.gameObject, new Vector3(3, 0, 0), Quaternion.identity).GetComponent<Projectile>();
        // Flying left at 6 units a second from x = 3, the shot crosses the origin, where the
        // player stands, after about 0.5 s.
        flying.body2D.velocity = new Vector2(-6, 0);
        // The wait comes before the strikes so that the shots' colliders are already on (see the
        // last test).
        Engine.Seconds(0.15f);
        // The last argument is the damage ID; only ID 16 removes the shot.
        Strike(passed, 10, 1);
        Strike(parried, 10, 16);
        Assert.True(passed);
        Assert.False(parried);
        Assert.True(Engine.RunUntil(() => !flying, 60));
        // Put away on reaching the player, so it must stop between x = 0 and 0.7 rather than fly
        // on.
        Assert.InRange(flying.transform.position.x, 0f, 0.7f);
        NoErrors();
    }

    // =====================================================================================================
    // the rules these jobs rest on

    [Fact]
    public void RandomSpawnsOnFloorsThreeAndFourAreCountedPerTypeAndKeepTheCaps()
    {
        Room(floor: 3);
        gm.frostWarrior = EnemyPrefab<FrostWarrior>("FrostWarrior", 8, 60).gameObject;
        gm.frostArcher = EnemyPrefab<FrostArcher>("FrostArcher", 9, 40).gameObject;
        gm.frostPaladin = EnemyPrefab<FrostPaladin>("FrostPaladin", 10, 80).gameObject;
        gm.frostMage = EnemyPrefab<FrostMage>("FrostMage", 11, 40).gameObject;
        // i % 10 - 5 gives x from -5 to 4 and i / 10 - 7 gives y from -7 to 7, so the 150 spawns
        // fill a 10 × 15 grid with no two on one spot.
        for (int i = 0; i < 150; i++) gm.SpawnRandomEnemy(new Vector3(i % 10 - 5, i / 10 - 7, 0));
        Assert.Equal(3, gm.frostPaladinCount);                      // the elite and the caster are capped; their rolls fall through
        Assert.Equal(2, gm.frostMageCount);
        // Each count must match the number of live objects of its type, so counting never drifts
        // from the scene.
        Assert.Equal(Object.FindObjectsOfType<FrostArcher>().Length, gm.frostArcherCount);
        Assert.Equal(Object.FindObjectsOfType<FrostWarrior>().Length, gm.frostWarriorCount);
        // 150 spawns less the 3 paladins and 2 mages leaves 145 archers and warriors.
        Assert.Equal(145, gm.frostArcherCount + gm.frostWarriorCount);

        // Moves the run on to floor four, so the spawner draws from the floor-four slots assigned
        // next.
        gm.runSettings.levelNumber = 4;
        gm.goon = EnemyPrefab<Goon>("Goon", 12, 40).gameObject;
        gm.pistolWhipper = EnemyPrefab<PistolWhipper>("PistolWhipper", 13, 50).gameObject;
        gm.trenchcoat = EnemyPrefab<Trenchcoat>("Trenchcoat", 14, 80).gameObject;
        gm.magician = EnemyPrefab<Magician>("Magician", 15, 60).gameObject;
        for (int i = 0; i < 150; i++) gm.SpawnRandomEnemy(new Vector3(i % 10 - 5, i / 10 - 7, 0));
        Assert.Equal(3, gm.magicianCount);
        Assert.Equal(2, gm.trenchcoatCount);
        Assert.Equal(Object.FindObjectsOfType<PistolWhipper>().Length, gm.pistolWhipperCount);
        Assert.Equal(Object.FindObjectsOfType<Goon>().Length, gm.goonCount);
        // Again 150 less 3 magicians and 2 trenchcoats gives 145.
        Assert.Equal(145, gm.pistolWhipperCount + gm.goonCount);
        gm.SpawnEnemyFromCurrentFloor(5, Vector3.zero);              // no fifth enemy on a floor
        // 150 enemies from each floor make 300, so index 5 must add none.
        Assert.Equal(300, Object.FindObjectsOfType<EnemyBase>().Length);
    }

    [Fact]
    public void WarriorsShareNoCrystalAndSeekNoneWhileCharged()
    {
        Room(floor: 3);
        gm.frostWarrior = WarriorPrefab().gameObject;
        var first = Spawn<FrostWarrior>(1, new Vector3(6, 0, 0));
        // The two warriors stand one unit apart, and the crystal goes halfway between them and 2
        // units up, inside both sight triggers.
        var second = Spawn<FrostWarrior>(1, new Vector3(6, -1, 0));
        Engine.Seconds(3.1f);
        var crystal = Crystal((first.transform.position + second.transform.position) / 2 + new Vector3(0, 2, 0));
        Frames(1);
        // Single throws unless exactly one warrior claims the crystal.
        var eater = new[] { first, second }.Single(w => w.icePillar == crystal);
        var other = eater == first ? second : first;
        Assert.Null(other.icePillar);
        Assert.False(other.goingToPillar);
        other.Hit(100, Vector3.zero, new List<int> { 1 });           // (a swing here would also reach the eater's sight trigger)
        Engine.Seconds(0.3f);
        Assert.False(other.isAlive);

        Assert.True(Engine.RunUntil(() => eater.myAnim.GetInteger("ActionNum") == 5, 120));
        for (int i = 0; i < 4; i++) { Call(eater, "HitPillar"); Frames(1); }
        Engine.Seconds(0.6f);
        Call(crystal, "Delete");
        Frames(1);
        // Placed 2 units above the charged warrior, well within its sight radius, yet it must stay
        // unclaimed.
        var ignored = Crystal(eater.transform.position + new Vector3(0, 2, 0));
        Frames(2);
        Assert.False(ignored.isBeingEaten);                        // charged: it seeks no crystal
        Assert.False(eater.goingToPillar);

        // Charged at 200 HP, 135 damage leaves 65, below a third of 200 (about 66.7), so the
        // charge ends and the base material returns.
        eater.Hit(135, Vector3.zero, new List<int> { 1 });          // down to a third: the charge wears off
        Frames(1);
        Assert.False(eater.enraged);
        Assert.StartsWith("Base", eater.sprite.material.name);
        // The first ignored crystal is removed so the next one is the only crystal in sight, and
        // the warrior must claim it at once.
        Call(ignored, "Delete");
        Frames(1);
        var next = Crystal(eater.transform.position + new Vector3(0, 2, 0));
        Frames(2);
        Assert.Same(next, eater.icePillar);
        Assert.True(eater.goingToPillar);
        NoErrors();
    }

    [Fact]
    public void FirstSnowballSplitsIntoEightShardsAndAShardDoesNot()
    {
        Room(floor: 3);
        var ballPrefab = Shot("SnowBall");
        var prefabBall = ballPrefab.AddComponent<FrostSnowBall>();
        prefabBall.body2D = ballPrefab.GetComponent<Rigidbody2D>();
        // Shards are plain shots, so they carry no FrostSnowBall and cannot split again.
        prefabBall.snowProjectile = Shot("SnowShard");
        var ball = Object.Instantiate(ballPrefab, new Vector3(2, 2, 0), Quaternion.identity).GetComponent<FrostSnowBall>();
        ball.body2D.velocity = new Vector2(3, 0);
        Call(ball, "StopSnowBall");                                 // animation event
        var shards = Bodies("SnowShard");
        Assert.Equal(8, shards.Count);
        Assert.All(shards, b => Assert.Equal(5f, b.velocity.magnitude, 3));
        // One shard keeps the ball's own direction: the ball moved along +x, so one shard flies at
        // (5, 0).
        Assert.Contains(shards, b => Vector2.Distance(b.velocity, new Vector2(5, 0)) < 0.01f);
        // Each shard's nearest neighbour is 45 degrees away, and 8 × 45 = 360, so the eight make
        // an even full ring.
        Assert.All(shards, a => Assert.Equal(45f, shards.Where(b => b != a).Min(b => Angle(a.velocity, b.velocity)), 1));
        Assert.Equal(Vector2.zero, ball.body2D.velocity);

        var shard = Object.Instantiate(ballPrefab, new Vector3(-2, 2, 0), Quaternion.identity).GetComponent<FrostSnowBall>();
        // isFirst is cleared on the instance, so this ball stops without splitting and the shard
        // count stays at eight.
        shard.isFirst = false;
        shard.body2D.velocity = new Vector2(0, 3);
        Call(shard, "StopSnowBall");
        Assert.Equal(8, Bodies("SnowShard").Count);
        Assert.Equal(Vector2.zero, shard.body2D.velocity);
        Call(shard, "DestroySelf");                                 // animation event
        // Unity destroys objects at the end of the frame, so one frame must pass before the ball
        // reads as gone.
        Frames(1);
        Assert.False(shard);
        NoErrors();
    }

    [Fact]
    public void MagicianStruckWhileItsHatsAreOutDropsTheTrick()
    {
        Room(floor: 4);
        gm.magician = MagicianPrefab().gameObject;
        var magician = Spawn<Magician>(4, new Vector3(-4, 2, 0));
        // Without this listener, the strike below would not reach the magician's hit handling in
        // this test.
        magician.customHitFunction.AddListener(magician.CustomHitFunction);   // the prefab's hit hook
        Assert.True(Engine.RunUntil(() => magician.myAnim.GetInteger("ActionNum") == 4, 900));
        var hats = Object.FindObjectsOfType<MagicianHat>().ToList();
        Assert.Equal(4, hats.Count);
        // It can be staggered only while the hats are out; the strike must end that, pop every hat
        // (ActionNum -99) and cancel the attack.
        Assert.True(magician.canBeStaggered);
        Strike(magician, 10);
        Assert.All(hats, h => Assert.Equal(-99, h.myAnim.GetInteger("ActionNum")));
        Assert.False(magician.isMidAttack);
        Assert.False(magician.canBeStaggered);
        // Its path target is set to where it stands, so it holds its place instead of walking off.
        Assert.True(Vector2.Distance(magician.transform.position, magician.destinationSetter.target.position) < 0.2f);   // it stays put
        Engine.Seconds(1.5f);
        Assert.All(hats, h => Assert.False(h));
        Assert.True(magician.aiPath.canMove);
        Assert.NotEqual(2, magician.myAnim.GetInteger("ActionNum"));  // no cards after a spoiled trick
        // After the one strike the magician must be left with exactly 50 HP.
        Assert.Equal(50, magician.currentHP);
        NoErrors();
    }

    [Fact]
    public void DungeonBulletsSplitAfterTheirDelayStopHomingInTimeAndPopWhenStalled()
    {
        Room(floor: 4);
        var splitterPrefab = Bullet("Splitter");
        splitterPrefab.splitAfterDelay = true;
        // With a delay of 2 s, the bullet shows full alpha at 0.5 s, fades by 1.5 s with no shards
        // yet, and is gone with eight shards at 2.1 s.
        splitterPrefab.splitDelay = 2f;
        splitterPrefab.splitBullet = Shot("SplitShard");
        splitterPrefab.splitAmount = 8;
        var splitter = Object.Instantiate(splitterPrefab.gameObject, new Vector3(5, 5, 0), Quaternion.identity).GetComponent<BulletDungeon4>();
        Engine.Seconds(0.5f);
        Assert.Equal(1f, splitter.sprite.color.a);
        Engine.Seconds(1f);
        Assert.True(splitter.sprite.color.a < 1f);                  // it pulses in its last second
        Assert.Empty(Bodies("SplitShard"));
        Engine.Seconds(0.6f);
        Assert.False(splitter);
        var shards = Bodies("SplitShard");
        Assert.Equal(8, shards.Count);
        // The shards all fly at 4.5, checked to three decimal places.
        Assert.All(shards, b => Assert.Equal(4.5f, b.velocity.magnitude, 3));

        var seekerPrefab = Bullet("Seeker");
        seekerPrefab.findPlayerOnStart = true;
        seekerPrefab.stopFollowingAfterDelay = 0.5f;
        var seeker = Object.Instantiate(seekerPrefab.gameObject, new Vector3(-8, 8, 0), Quaternion.identity).GetComponent<BulletDungeon4>();
        // The target is checked straight after Instantiate, with no frame stepped.
        Assert.Same(Player.gameObject, seeker.target);
        // The seeker starts at (-8, 8) flying along +x, with the player below it at the origin, so
        // homing has to pull the velocity's y negative.
        seeker.body2D.velocity = new Vector2(6, 0);
        Engine.Seconds(0.3f);
        Assert.True(seeker.body2D.velocity.y < -0.3f);              // it bends toward the player
        Engine.Seconds(0.3f);
        // At 0.6 s the 0.5 s follow time has passed, so the heading read here must stay exactly
        // the same 0.4 s later.
        var heading = seeker.body2D.velocity;
        Engine.Seconds(0.4f);
        Assert.Equal(heading, seeker.body2D.velocity);              // and then flies straight

        var plain = Object.Instantiate(Bullet("Plain").gameObject, new Vector3(-5, -5, 0), Quaternion.identity).GetComponent<BulletDungeon4>();
        plain.body2D.velocity = new Vector2(0, -5);
        Engine.Seconds(0.2f);
        Assert.True(plain);
        // Once the speed is zero the bullet must be gone within two frames.
        plain.body2D.velocity = Vector2.zero;                       // stopped by a wall
        Frames(2);
        Assert.False(plain);
        NoErrors();
    }

    [Fact]
    public void EnemyShotsWaitBeforeTheyHitExplodeOnTheirTimerAndBounceOnce()
    {
        Room(floor: 2);
        Wall(new Vector3(3, 0, 0), new Vector2(1, 4));
        Wall(new Vector3(-3, 0, 0), new Vector2(1, 4));
        // Created inside the wall at x = 3, the arrow must survive three frames and be gone 0.15 s
        // later.
        var stuck = Object.Instantiate(EnemyShot("Arrow").gameObject, new Vector3(3, 0, 0), Quaternion.identity).GetComponent<Projectile>();
        Frames(3);
        Assert.True(stuck);                                          // born in the wall: its collider is not on yet
        Engine.Seconds(0.15f);
        Assert.False(stuck);

        var timedPrefab = EnemyShot("Fireball");
        timedPrefab.deathTimed = true;
        timedPrefab.deathTimer = 0.5f;
        timedPrefab.explosionPrefab = Effect("FireballBoom");
        var timed = Object.Instantiate(timedPrefab.gameObject, new Vector3(0, 5, 0), Quaternion.identity).GetComponent<Projectile>();
        Engine.Seconds(0.4f);
        // With a 0.5 s timer there is no explosion at 0.4 s, and by 0.6 s the shot is gone and
        // exactly one explosion exists.
        Assert.Equal(0, Count("FireballBoom"));
        Engine.Seconds(0.2f);
        Assert.False(timed);
        Assert.Equal(1, Count("FireballBoom"));

        var bouncyPrefab = EnemyShot("Bouncer");
        // A solid collider, not a trigger, lets physics make the shot bounce off the wall.
        bouncyPrefab.circleCollider2D.isTrigger = false;
        bouncyPrefab.doesBounce = true;
        bouncyPrefab.changeMaterialAfterBounce = true;
        bouncyPrefab.afterBounceMaterial = new Material { name = "Bounced" };
        bouncyPrefab.sprite = bouncyPrefab.gameObject.AddComponent<SpriteRenderer>();
        var bouncy = Object.Instantiate(bouncyPrefab.gameObject, new Vector3(0, 1, 0), Quaternion.identity).GetComponent<Projectile>();
        // Starting at (0, 1) at 8 units a second, it reaches the wall that spans x = 2.5 to 3.5.
        bouncy.body2D.velocity = new Vector2(8, 0);
        Assert.True(Engine.RunUntil(() => bouncy.body2D.velocity.x < 0, 60));
        // After the bounce the velocity must be exactly (-5, 0), so the bounce sets a speed of 5
        // rather than keeping 8.
        Assert.Equal(new Vector2(-5, 0), bouncy.body2D.velocity);
        Assert.StartsWith("Bounced", bouncy.sprite.material.name);
        Assert.True(Engine.RunUntil(() => !bouncy, 120));           // the second wall puts it away
        // It must end near the left wall's right face at x = -2.5, so it bounces only once and is
        // put away on the second wall.
        Assert.InRange(bouncy.transform.position.x, -3f, -2f);
        NoErrors();
    }
}
