// The start: does Unity's part for the first scene. Creates the first scene's objects, runs the stand-in engine's frames
// and plays the user's part: on a first launch it clicks the language named on the command line (English when none is
// named), then presses a key, until "WelcomeScreen" is reached, whose title it then creates. PlayerPrefs and the save
// live in STANDIN_DATA_DIR.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        string language = args.FirstOrDefault(a => !a.StartsWith("--")) ?? "English";
        int maxFrames = 600;
        Engine.Reset(null, "SplashScreen");
        Debug.Log("Data folder: " + Application.persistentDataPath);
        SceneManager.sceneLoaded += (scene, mode) => Debug.Log("Scene loaded: " + scene.name);

        FirstScene.CreateGameManager();
        var splash = FirstScene.CreateSplashScreen(out var languageMenu);
        Engine.Frame();
        Debug.Log(string.Format("Settings applied: fullscreen mode {0}, vSync {1}, target frame rate {2}, resolution {3}x{4}, blood vanish {5}, debris vanish {6}, indicator opacity {7}, pixel perfect {8}",
            Screen.fullScreenMode, QualitySettings.vSyncCount, Application.targetFrameRate, Screen.width, Screen.height,
            PlayerPrefs.GetInt("BloodSplaterVanishTime"), PlayerPrefs.GetInt("PropDebrisVanishTime"),
            PlayerPrefs.GetInt("EnemyAttackIndicatorOpacity"), PlayerPrefs.GetInt("PixelPerfectCamera")));

        // The splash animation's event opens the first object.
        Engine.Frames(30);
        splash.OpenFirstObject();
        for (int frame = 0; frame < maxFrames && SceneManager.GetActiveScene().name != "WelcomeScreen"; frame++)
        {
            if (languageMenu && languageMenu.gameObject.activeInHierarchy && frame == 10)
            {
                var button = languageMenu.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == language);
                if (button == null) { Debug.LogError("No language button named " + language); return 2; }
                Debug.Log("Language button clicked: " + language);
                button.onClick.Invoke();
            }
            else if (splash && splash.objects[1].activeSelf && frame % 20 == 0) Input.Press();
            Engine.Frame();
        }
        bool reached = SceneManager.GetActiveScene().name == "WelcomeScreen";
        // The welcome scene's title applies the saved language at its Start.
        if (reached) { FirstScene.CreateWelcomeScreen(out _); Engine.Frame(); }
        Debug.Log("Language: " + PlayerPrefs.GetString("CurrentLanguage") + " (LocalizationManager: " + Assets.SimpleLocalization.LocalizationManager.Language + ")");
        Debug.Log(reached ? "WelcomeScreen reached" : "WelcomeScreen not reached");
        Application.Quit();
        return reached ? 0 : 1;
    }
}
