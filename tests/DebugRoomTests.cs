// J63 the debug rooms: TestRoom, LocalizationRoom, LocalizationTesting and Test132 run in a scene.
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class DebugRoomTests : EngineTest
{
    /// <summary>
    /// Finds an instance field by name whether it is public or not; if the name is misspelled,
    /// GetField returns null and the SetValue call throws a NullReferenceException.
    /// </summary>
    static void SetField(object target, string name, object value)
        => target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    /// <summary>
    /// The returned Coin is marked as a pooled object, and its prefab name is what the orb
    /// assertions later match by prefix.
    /// </summary>
    static Coin CoinPrefab(string name)
    {
        var prefab = Engine.NewPrefab(name);
        prefab.AddComponent<SpriteRenderer>();
        prefab.AddComponent<Animator>();
        var coin = prefab.AddComponent<Coin>();
        coin.isPooledObject = true;
        return coin;
    }

    [Fact]
    public void TestRoomSetsHealthAndSpawnsPooledOrbsOnMouseButtons()
    {
        var gm = NewGameManager();
        var pooler = new GameObject("Pooler").AddComponent<Pooler>();
        SetField(pooler, "coin", CoinPrefab("Coin"));
        SetField(pooler, "experience", CoinPrefab("Experience"));
        var room = new GameObject("TestRoom").AddComponent<TestRoom>();
        room.controlsAnim = room.gameObject.AddComponent<Animator>();
        // One frame is advanced so the room's setup runs before its effect on run settings and on
        // the animator is checked.
        Frames(1);
        Assert.Equal(6, gm.runSettings.playerMaxHP);
        Assert.Equal(1, room.controlsAnim.GetInteger("ActionNum"));

        // Each press gets its own frame so it is handled on its own; the test expects one orb per
        // press, two in all, found among the pooler's children.
        Mouse.current.middleButton.Press();
        Frames(1);
        Mouse.current.rightButton.Press();
        Frames(1);
        // Orbs are told apart by name prefix rather than full name, since spawned copies may carry
        // a suffix.
        var orbs = pooler.GetComponentsInChildren<Coin>();
        Assert.Equal(2, orbs.Length);
        Assert.Contains(orbs, c => c.name.StartsWith("Experience"));
        Assert.Contains(orbs, c => c.name.StartsWith("Coin") && c.worth == 1);
    }

    [Fact]
    public void LocalizationRoomLaysOutEveryRelicAndTestingUnlocksEverything()
    {
        var gm = NewGameManager();
        var prefab = Engine.NewPrefab("Relic").AddComponent<RelicPickup>();
        var room = new GameObject("LocalizationRoom").AddComponent<LocalizationRoom>();
        room.relicPrefab = prefab;
        Frames(1);
        var relics = Object.FindObjectsOfType<RelicPickup>();
        // One pickup is expected per entry in relicSprites.
        Assert.Equal(gm.relicSprites.Length, relics.Length);
        // Tracing the numbers, -15 + 5 * 2 = -5 and 17 * -3 = -51, so relic 260 must sit at (-5,
        // -51, 0).
        Assert.Contains(relics, r => r.relicID == 260 && r.transform.position == new Vector3(-15 + 5 * 2, 17 * -3, 0));

        var testing = new GameObject("Testing").AddComponent<LocalizationTesting>();
        testing.UnlockEverything();
        Assert.True(gm.saveLoad.unlockedOutfits[2]);
        Assert.All(gm.saveLoad.unlockedRelics, r => Assert.Equal(1, r));
        testing.LoadScene("LocalizationRoom");
        // The scene change is checked only after a frame has passed.
        Frames(1);
        Assert.Equal("LocalizationRoom", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void Test132BodyEasesTowardItsEndPosition()
    {
        var mover = new GameObject("Mover").AddComponent<Test132>();
        mover.body2d = mover.gameObject.AddComponent<Rigidbody2D>();
        mover.endPosition = new Vector3(10, 0, 0);
        mover.speed = 0.5f;
        // After five seconds, x must lie between 5 and 10.01, so the body has moved at least
        // halfway toward endPosition and gone no more than 0.01 past it.
        Engine.Seconds(5f);
        Assert.InRange(mover.transform.position.x, 5f, 10.01f);
    }
}
