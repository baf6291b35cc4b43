// Shared test set-up: each test starts from an empty scene, a fresh data folder (PlayerPrefs and the save), and, where it
// asks for one, the GameManager object as the first scene holds it, with the data fields that the scene fills in.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
    protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "standin-test-" + Guid.NewGuid().ToString("N"));

    /// <summary>Random is seeded the same for every test, so a run of the frames is the same each time.</summary>
    protected EngineTest() { Engine.Reset(DataFolder, "Test"); Debug.Lines.Clear(); UnityEngine.Random.seed = 1; }

    public void Dispose()
    {
        Engine.Reset(null, "Test");
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }

    /// <summary>The GameManager object with its save loaded (Awake run) and its data arrays filled as the scene fills them.</summary>
    protected static GameManager NewGameManager(Action<GameManager> beforeAwake = null)
    {
        return FirstScene.CreateGameManager(gm =>
        {
            FillSceneData(gm);
            beforeAwake?.Invoke(gm);
        });
    }

    /// <summary>The texts and values that the scene holds for every relic and gem, in their plainest form.</summary>
    public static void FillSceneData(GameManager gm)
    {
        const int relics = 261;
        gm.relicNamesAndDescriptions = Enumerable.Range(0, relics).Select(i => "Relic " + i + "\nDescription of relic " + i + " [[num]]\n2\nFlavour " + i).ToArray();
        gm.relicCurseDescriptions = Enumerable.Range(0, relics).Select(i => "Curse of relic " + i + " [[num]]").ToArray();
        gm.relicNormalValues = Enumerable.Repeat(1f, relics).ToArray();
        gm.relicCursedValues = Enumerable.Repeat(1f, relics).ToArray();
        gm.relicSprites = Enumerable.Range(0, relics).Select(i => new Sprite { name = "relic" + i }).ToArray();
        gm.cursedRelicSprites = Enumerable.Range(0, relics).Select(i => new Sprite { name = "cursed" + i }).ToArray();
        gm.gemDescriptionsAndUpgrades = Enumerable.Range(0, 8).Select(i => "Gem " + i + "\nActive " + i + "\nPassive " + i + "\nUpgrade 1\nUpgrade 2\nUpgrade 3\nUpgrade 4").ToArray();
        gm.gemSprites = Enumerable.Range(0, 8).Select(i => new Sprite { name = "gem" + i }).ToArray();
        gm.tips = new[] { "Tip one", "Tip two" };
        gm.hitColors = new[] { Color.white, Color.red };
    }

    protected static void Frames(int n = 1) => Engine.Frames(n);
    protected static bool Logged(string part) => Debug.Lines.Any(l => l.Contains(part));

    /// <summary>No message or coroutine of the scene threw on the way.</summary>
    protected static void NoErrors()
    {
        var errors = Debug.Lines.Where(l => l.Contains("Exception")).ToList();
        if (errors.Count > 0) Assert.Fail(string.Join("\n", errors));
    }
}
