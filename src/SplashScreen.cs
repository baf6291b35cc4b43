/*
 * Runs the startup splash sequence. On start it writes default PlayerPrefs values for settings
 * that have never been saved, then applies any stored fullscreen, vSync and resolution choices.
 * After that it steps through two splash objects and then loads the welcome screen. Keypress
 * advancing works only after LoadNext has been called once, because that is the only place
 * canOpenNext becomes true.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScreen : MonoBehaviour
{
    public GameObject[] objects;
    bool loadingNextLevel;
    bool canOpenNext;
    int currentObjectID;

    private void Start()
    {
        SetStartingGameSettings();
    }
    void SetStartingGameSettings()
    {
        // This is the default frame cap; it stays in place if no vSync preference is stored.
        Application.targetFrameRate = 60;
        // These defaults are written only when a key is missing, so saved player choices are never
        // overwritten.
        if (!PlayerPrefs.HasKey("BloodSplaterVanishTime"))
        {
            PlayerPrefs.SetInt("BloodSplaterVanishTime", 10);
        }
        if (!PlayerPrefs.HasKey("PropDebrisVanishTime"))
        {
            PlayerPrefs.SetInt("PropDebrisVanishTime", 10);
        }
        if (!PlayerPrefs.HasKey("EnemyAttackIndicatorOpacity"))
        {
            PlayerPrefs.SetInt("EnemyAttackIndicatorOpacity", 6);
        }
        if (!PlayerPrefs.HasKey("PixelPerfectCamera"))
        {
            PlayerPrefs.SetInt("PixelPerfectCamera", 1);
        }
        if (!PlayerPrefs.HasKey("CurrentLanguage"))
        {
            PlayerPrefs.SetString("CurrentLanguage", "English");
        }
        // Display options are applied only when their key exists; otherwise the engine's current
        // settings are left unchanged.
        if (PlayerPrefs.HasKey("FullScreen"))
        {
            if (PlayerPrefs.GetInt("FullScreen") == 1)
            {
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            }
            else
            {
                Screen.fullScreenMode = FullScreenMode.Windowed;
            }
        }
        if (PlayerPrefs.HasKey("vSync"))
        {
            if (PlayerPrefs.GetInt("vSync") == 1)
            {
                QualitySettings.vSyncCount = 1;
                // With vSync on, the frame cap is raised to 120, so the monitor's refresh rate
                // sets the actual rate.
                Application.targetFrameRate = 120;
            }
            else
            {
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = 60;
            }
        }
        if (PlayerPrefs.HasKey("Resolution"))
        {
            int chosenSolution = PlayerPrefs.GetInt("Resolution");
            // The stored index is checked against the current resolution list, because that list
            // can differ between machines and sessions.
            if (chosenSolution >= 0 && chosenSolution < Screen.resolutions.Length)
            {
                Resolution resolution = Screen.resolutions[chosenSolution];
                Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
            }
        }
    }
    public void LoadWelcomeScreen()
    {
        // This guard stops repeated input from starting more than one scene load.
        if (!loadingNextLevel)
        {
            loadingNextLevel = true;
            SceneManager.LoadScene("WelcomeScreen");
        }
    }

    public void OpenFirstObject()
    {
        if (PlayerPrefs.HasKey("FirstLocalizationSet") && PlayerPrefs.GetInt("FirstLocalizationSet") == 1)
        {
            // A scene load takes effect only after the current frame, so the activation below
            // still runs.
            SceneManager.LoadScene("WelcomeScreen");
        }
        objects[currentObjectID].SetActive(true);
    }

    void Update()
    {
        if (!canOpenNext)
        {
            return;
        }
        // Once the second object is reached, input is ignored and LoadNext leaves the splash.
        if (currentObjectID >= 2)
        {
            return;
        }
        if (Input.anyKeyDown)
        {
            LoadNext();
        }
    }

    public void LoadNext()
    {
        // This assumes objects holds at least two entries. From index 0 it swaps object 0 for
        // object 1, and from index 1 it loads the welcome screen.
        if (currentObjectID >= 1)
        {
            LoadWelcomeScreen();
            canOpenNext = false;
        }
        else
        {
            currentObjectID++;
            objects[currentObjectID - 1].SetActive(false);
            objects[currentObjectID].SetActive(true);
            canOpenNext = true;
        }
    }
}
