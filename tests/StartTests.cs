// J1 start of the program and J2 the game manager's bootstrap, through the first scene that the start program builds.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests of the splash and language flow and of the game manager's single-instance start-up.
/// </summary>
public class StartTests : EngineTest
{
    [Fact]
    public void SplashAppliesFirstLaunchDefaultsThenLanguageAndKeyReachWelcomeScreen()
    {
        // These prefs stand for a saved display setup, and the assertions below expect it to give
        // a windowed 1280-wide screen and a 120 target frame rate.
        PlayerPrefs.SetInt("FullScreen", 0);
        PlayerPrefs.SetInt("vSync", 1);
        PlayerPrefs.SetInt("Resolution", 0);
        NewGameManager();
        // The language menu is handed back through out; it only becomes active after
        // OpenFirstObject runs.
        var splash = FirstScene.CreateSplashScreen(out var menu);
        Frames(2);
        Assert.Equal(10, PlayerPrefs.GetInt("BloodSplaterVanishTime"));
        Assert.Equal("English", PlayerPrefs.GetString("CurrentLanguage"));
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Equal(120, Application.targetFrameRate);
        Assert.Equal(1280, Screen.width);

        splash.OpenFirstObject();
        Frames(2);
        Assert.True(menu.gameObject.activeSelf);
        // Choosing a language saves it, sets FirstLocalizationSet to 1 and moves the splash to its
        // second object while the scene stays the same.
        menu.GetComponentsInChildren<Button>().First(b => b.name == "Spanish").onClick.Invoke();
        Frames(2);
        Assert.Equal("Spanish", PlayerPrefs.GetString("CurrentLanguage"));
        Assert.Equal(1, PlayerPrefs.GetInt("FirstLocalizationSet"));
        Assert.True(splash.objects[1].activeSelf);
        Assert.Equal("Test", SceneManager.GetActiveScene().name);

        // A key press then leaves the splash for WelcomeScreen, and GameManager.instance is still
        // set after the load.
        Input.Press();
        Frames(2);
        Assert.Equal("WelcomeScreen", SceneManager.GetActiveScene().name);
        Assert.NotNull(GameManager.instance);
    }

    [Fact]
    public void SecondLaunchSkipsTheLanguageMenu()
    {
        // With FirstLocalizationSet already 1, opening the splash leads to WelcomeScreen with no
        // language choice and no key press.
        PlayerPrefs.SetInt("FirstLocalizationSet", 1);
        var splash = FirstScene.CreateSplashScreen(out _);
        Frames(1);
        splash.OpenFirstObject();
        Frames(1);
        Assert.Equal("WelcomeScreen", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void GameManagerKeepsOneInstanceAndCreatesLoadingCanvas()
    {
        var gm = NewGameManager();
        Assert.Same(gm, GameManager.instance);
        Assert.NotNull(LevelLoader.instance);
        // The second manager must be destroyed within a frame, and Assert.False on it relies on
        // Unity treating a destroyed object as false.
        var duplicate = NewGameManager();
        Frames(1);
        Assert.False(duplicate);
        // After a scene load the first manager and the loader are still alive, and only one
        // GameManager exists.
        SceneManager.LoadScene("LevelSelect");
        Frames(1);
        Assert.True(gm);
        Assert.True(LevelLoader.instance);
        Assert.Single(Object.FindObjectsOfType<GameManager>());
    }

    [Fact]
    public void PrologueBuildResetsOutfitTwo()
    {
        var first = NewGameManager();
        first.saveLoad.unlockedOutfits[2] = true;
        first.saveLoad.outfitKills[2] = 40;
        // The save is written and the engine reset on the same data folder, so the prologue
        // manager loads that save; isPrologue must clear outfit 2 and its kill count.
        first.saveLoad.Save();
        Engine.Reset(DataFolder, "Test");

        var gm = NewGameManager(g => g.isPrologue = true);
        Assert.False(gm.saveLoad.unlockedOutfits[2]);
        Assert.Equal(0, gm.saveLoad.outfitKills[2]);
    }
}
