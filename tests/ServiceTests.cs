// J54 Steam achievements (only in a Steam build) and J59 the cheat console.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Tests of the Steam integration and the cheat console; each test builds its game manager through
/// NewGameManager and steps frames so that component start-up runs before anything is asserted.
/// </summary>
public class ServiceTests : EngineTest
{
    [Fact]
    public void SteamBuildInitsClientAndKeepsAchievements()
    {
        // The callback passed to NewGameManager turns isSteamBuild on, and the two frames that
        // follow give the manager time to connect before isSteamConnected is checked.
        var gm = NewGameManager(g => g.isSteamBuild = true);
        Frames(2);
        Assert.True(gm.isSteamConnected);
        // The achievement starts locked, and unlocking and then clearing it round-trips its status
        // through the same integration object.
        Assert.False(gm.steamIntegration.IsThisAchievementUnlocked("ACH_DefeatBoss1"));
        gm.steamIntegration.UnlockAchievement("ACH_DefeatBoss1");
        Assert.True(gm.steamIntegration.IsThisAchievementUnlocked("ACH_DefeatBoss1"));
        gm.steamIntegration.ClearAchievementStatus("ACH_DefeatBoss1");
        Assert.False(gm.steamIntegration.IsThisAchievementUnlocked("ACH_DefeatBoss1"));
        // The test expects TestAchievements to act on the number keys: Alpha2 unlocks
        // ACH_FirstGame, Alpha1 logs its status and Alpha3 clears it. Each press needs one frame
        // before its effect can be seen.
        var tester = new GameObject("TestAchievements").AddComponent<TestAchievements>();
        Input.Press(KeyCode.Alpha2);
        Frames(1);
        Assert.True(gm.steamIntegration.IsThisAchievementUnlocked("ACH_FirstGame"));
        Input.Press(KeyCode.Alpha1);
        Frames(1);
        Assert.True(Logged("Achievement ACH_FirstGame status: True"));
        Input.Press(KeyCode.Alpha3);
        Frames(1);
        Assert.False(gm.steamIntegration.IsThisAchievementUnlocked("ACH_FirstGame"));

        // Quitting the application is expected to shut the Steam client down, so
        // SteamClient.IsValid reads false right after.
        Application.Quit();
        Assert.False(Steamworks.SteamClient.IsValid);
    }

    [Fact]
    public void NonSteamBuildLeavesSteamAloneAndHidesSteamItems()
    {
        // Without a callback, isSteamBuild keeps the value NewGameManager leaves it at, and these
        // assertions expect Steam to stay unconnected.
        var gm = NewGameManager();
        // The SteamItem is added before the frames run, so the test can see it deactivate its own
        // game object when the build is not a Steam build.
        var item = new GameObject("SteamItem").AddComponent<SteamItem>();
        Frames(2);
        Assert.False(gm.isSteamConnected);
        Assert.False(item.gameObject.activeSelf);
        // Calls made while unconnected still reach the integration, which is expected to log the
        // method name after "steam not connected".
        gm.steamIntegration.UnlockAchievement("ACH_DefeatBoss1");
        Assert.True(Logged("steam not connected UnlockAchievement"));
    }

    /// <summary>
    /// Builds a console with its input field, audio source and two feedback clips. The clip names
    /// "yes" and "no" let tests read AudioSource.lastOneShot to tell whether a code was accepted.
    /// One frame lets the component start before use.
    /// </summary>
    static CheatCodesInput Console(out AudioSource audio)
    {
        var console = new GameObject("Cheats").AddComponent<CheatCodesInput>();
        console.inputField = new GameObject("Input").AddComponent<TMP_InputField>();
        console.audio = audio = console.gameObject.AddComponent<AudioSource>();
        console.cheatCodeSoundPositive = new AudioClip { name = "yes" };
        console.cheatCodeSoundNegative = new AudioClip { name = "no" };
        Frames(1);
        return console;
    }

    [Fact]
    public void CheatCodesChangeTheSaveAndTheRun()
    {
        var gm = NewGameManager();
        // The run's relic list must exist and start empty, so that relic codes can be checked
        // against it.
        gm.runSettings.currentRelics = new List<int>();
        var console = Console(out var audio);

        console.inputField.text = "gold";
        console.ActivateCheat();
        Assert.Equal(100, gm.runSettings.coins);
        Assert.Equal("yes", audio.lastOneShot.name);

        // godmode toggles: the first activation gives 10000 extra lives, and a second activation
        // with the same text sets them back to 0.
        console.inputField.text = "godmode";
        console.ActivateCheat();
        Assert.Equal(10000, gm.runSettings.extraLives);
        console.ActivateCheat();
        Assert.Equal(0, gm.runSettings.extraLives);

        console.inputField.text = "modifiers";
        console.ActivateCheat();
        // modifiers must mark every id in gm.modifierRelics with 1 in the save's unlockedRelics.
        Assert.All(gm.modifierRelics, id => Assert.Equal(1, gm.saveLoad.unlockedRelics[id]));

        // The digits after "nextrelic" are read as a number, so "012" gives 12. The next test
        // shows that "nextrelic999" is refused.
        console.inputField.text = "nextrelic012";
        console.ActivateCheat();
        Assert.Equal(12, gm.nextRelicCheat);

        // This code unlocks outfit 2 in the save, and within three frames the active scene is
        // WelcomeScreen.
        console.inputField.text = "iwanttopublishthis";
        console.ActivateCheat();
        Assert.True(gm.saveLoad.unlockedOutfits[2]);
        Frames(3);
        Assert.Equal("WelcomeScreen", SceneManager.GetActiveScene().name);

        console.inputField.text = "clearprefs";
        // The key is written just before activation, so its absence afterwards proves that
        // clearprefs deletes PlayerPrefs.
        PlayerPrefs.SetInt("Resolution", 1);
        console.ActivateCheat();
        Assert.False(PlayerPrefs.HasKey("Resolution"));
    }

    [Fact]
    public void UnknownOrMalformedCodesChangeNothing()
    {
        var gm = NewGameManager();
        gm.runSettings.currentRelics = new List<int>();
        var console = Console(out var audio);
        // The inputs are empty text, an unknown word, "relic" without the "next" prefix, a relic
        // number the test expects refused, and letters where digits belong. Each one must play the
        // "no" clip.
        foreach (var code in new[] { "", "money", "relic12", "nextrelic999", "relicabc" })
        {
            console.inputField.text = code;
            console.ActivateCheat();
            Assert.Equal("no", audio.lastOneShot.name);
        }
        // After all five, coins stay at 0, no relic is added and nextRelicCheat keeps -1, because
        // no code set it.
        Assert.Equal(0, gm.runSettings.coins);
        Assert.Empty(gm.runSettings.currentRelics);
        Assert.Equal(-1, gm.nextRelicCheat);
    }
}
