/*
 * Drives the in-game pause menu and its exit and settings sub-menus from the Pause and Cancel
 * input actions, and stops time with Time.timeScale while paused. It registers itself with
 * GameManager in Awake, reads the shared PlayerInput and saved settings from there, and writes
 * slider changes back to saveLoad. Closing only starts the animator's close state and sets
 * isClosing. UnpauseFinal restores time and lets the menu open again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class PauseMenu : MonoBehaviour
{
    public bool canBePaused = true;
    
    public Image soundMutedImage;
    public Image musicMutedImage;
    public Text coinText;
    public Animator myAnim;
    public GameObject relicContainer;
    
    [Space(10)]
    [Header("Exit stuff")]
    public GameObject exitMenu;
    /// <summary>
    /// isClosing is set when a close starts and is cleared by UnpauseFinal or OnApplicationPause;
    /// while it is set, Pause presses are ignored.
    /// </summary>
    bool pauseMenuOpened;
    bool isClosing;
    public bool exitMenuOpened;
    public bool fastUnpause;

    [Space(10)]
    public Image[] gemImages;
    public Sprite transparent;

    /// <summary>
    /// Used as a stack: Cancel closes the most recently added menu that is still active.
    /// </summary>
    public List<GameObject> menusToClose = new List<GameObject>();
    public bool initialized;
    public bool isMainMenu;
    /// <summary>
    /// One flag per caller of OpenGamepadCursor; openerID must be 0 to 9, and slot 0 belongs to the
    /// pause menu itself.
    /// </summary>
    bool[] gamepadCursorOpenedArray = new bool[10];
    public GameObject gamepadCursorControl;

    [Space(10)]
    [Header("Sound stuff")]
    public GameObject settingsMenu;
    public bool settingsMenuOpened;
    public Slider soundSlider;
    public Slider musicSlider;
    public Slider screenShakeSlider;
    public Slider cameraLeadSlider;
    public AudioSource audio;
    public AudioClip closeMenuSound;

    [Space(10)]
    [Header("Cheat codes")]
    public GameObject cheatCodesObject;

    PlayerInput playerInput;

    string[] joystickNames;

    bool somethingConnected;
    public GameObject gamepadDisconnectedErrorImage;
    float joystickConnectTimer;

    /// <summary>
    /// Registers so GameManager can reach this menu; Start and LateUpdate read GameManager.instance
    /// directly.
    /// </summary>
    void Awake()
    {
        if (GameManager.instance != null)
        {
            GameManager.instance.pauseMenu = this;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        playerInput = GameManager.instance.playerInput;

        // A volume of zero or below shows the muted icon; SoundVolumeChanged applies the same
        // rule.
        if (GameManager.instance.saveLoad.soundVolume <= 0)
        {
            soundMutedImage.enabled = true;
        }
        else
        {
            soundMutedImage.enabled = false;
        }

        if (GameManager.instance.saveLoad.musicVolume <= 0)
        {
            musicMutedImage.enabled = true;
        }
        else
        {
            musicMutedImage.enabled = false;
        }

        GameManager.instance.musicManager.SetSoundVolume();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // While a level loads or pausing is disabled, an open menu and its sub-menus are shut and
        // no input is read. ClosePauseMenu leaves Time.timeScale as it is.
        if (GameManager.instance.levelLoading || !canBePaused)
        {
            if(pauseMenuOpened)
            {
                ClosePauseMenu();
                CloseExitMenu();
                CloseSoundMenu();
                pauseMenuOpened = false;
                exitMenuOpened = false;
                settingsMenuOpened = false;
                settingsMenu.SetActive(false);
                exitMenu.SetActive(false);
            }
            return;
        }

        // Cancel counts as Pause only under the Keyboard&Mouse control scheme; under other schemes
        // Cancel reaches only the back-out branch below.
        if (playerInput.actions["Pause"].WasPressedThisFrame() || (playerInput.actions["Cancel"].WasPressedThisFrame() && GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse"))
        {
            // The toggle is ignored while a close is in progress or a sub-menu is open, so Cancel
            // then falls through and closes the sub-menu instead.
            if(!isClosing && !exitMenuOpened && !settingsMenuOpened)
            {
                if (!pauseMenuOpened)
                {
                    OpenPauseMenu();
                    pauseMenuOpened = true;
                }
                else
                {
                    ClosePauseMenu();
                    CloseExitMenu();
                    CloseSoundMenu();
                    pauseMenuOpened = false;
                    exitMenuOpened = false;
                    settingsMenuOpened = false;
                    settingsMenu.SetActive(false);
                    exitMenu.SetActive(false);
                    isClosing = true;
                }
                audio.PlayOneShot(closeMenuSound);

                initialized = true;
                // Returning keeps the same Cancel press from also reaching the back-out branch,
                // which would close the menu just opened.
                return;
            }
        }

        if(playerInput.actions["Cancel"].WasPressedThisFrame())
        {
            if (pauseMenuOpened)
            {
                if(exitMenuOpened || settingsMenuOpened)
                {
                    // Walks backwards so removals do not shift entries not yet visited, and drops
                    // menus already hidden by other means. With [A active, B inactive], B is
                    // dropped, then A is closed and popped.
                    for (int i = menusToClose.Count - 1; i > -1; i--)
                    {
                        if (!menusToClose[i].activeSelf)
                        {
                            menusToClose[i].SetActive(false);
                            menusToClose.Remove(menusToClose[i]);
                        }
                    }
                    if (menusToClose.Count > 0)
                    {
                        menusToClose[menusToClose.Count - 1].SetActive(false);
                        menusToClose.RemoveAt(menusToClose.Count - 1);
                    }
                    else
                    {
                        // The exit and settings menus close only when no stacked menu remains; the
                        // pause menu stays open.
                        CloseExitMenu();
                        CloseSoundMenu();
                    }
                }
                else if(pauseMenuOpened)
                {
                    ClosePauseMenu();
                    CloseExitMenu();
                    CloseSoundMenu();
                    pauseMenuOpened = false;
                    exitMenuOpened = false;
                    settingsMenuOpened = false;
                    settingsMenu.SetActive(false);
                    exitMenu.SetActive(false);
                    isClosing = true;
                }

                audio.PlayOneShot(closeMenuSound);
            }
        }

        // Set on the first LateUpdate that gets past the loading guard; OnApplicationPause opens
        // the menu only after that.
        initialized = true;
    }

    public void AddOpenedMenuToList(GameObject menuObject)
    {
        menusToClose.Add(menuObject);
    }

    /// <summary>
    /// The cursor object stays on while any slot is true: with slots 0 and 3 set, clearing slot 0
    /// still leaves it on.
    /// </summary>
    public void OpenGamepadCursor(bool openIt, int openerID)
    {
        gamepadCursorOpenedArray[openerID] = openIt;
        bool turnOn = false;
        for (int i = 0; i < gamepadCursorOpenedArray.Length; i++)
        {
            if(gamepadCursorOpenedArray[i])
            {
                turnOn = true;
            }
        }
        gamepadCursorControl.SetActive(turnOn);
    }
    
    /// <summary>
    /// The pause argument is not read, so this runs on both pausing and resuming, and opens the
    /// menu if pausing is allowed and the menu is shut. If a close is in progress, the animator
    /// integers are set and isClosing is cleared so Pause input is accepted again.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if(GameManager.instance.levelLoading)
        {
            return;
        }
        if (initialized && canBePaused && !pauseMenuOpened)
        {
            OpenPauseMenu();
            if(isClosing)
            {
                myAnim.SetInteger("ActionNum", 3);
                myAnim.SetInteger("ActionNum2", 0);
                isClosing = false;
            }
            pauseMenuOpened = true;
        }
    }

    /// <summary>
    /// Works only while paused; loads the saved values into the four sliders before showing the
    /// settings menu.
    /// </summary>
    public void OpenSoundMenu()
    {
        if(!pauseMenuOpened) { return; }

        float soundVolume = GameManager.instance.saveLoad.soundVolume;
        float musicVolume = GameManager.instance.saveLoad.musicVolume;
        float screenShakeAmount = GameManager.instance.saveLoad.screenShakeAmount;
        float cameraLeadAmount = GameManager.instance.saveLoad.cameraLeadAmount;

        soundSlider.value = soundVolume;
        musicSlider.value = musicVolume;
        screenShakeSlider.value = screenShakeAmount;
        cameraLeadSlider.value = cameraLeadAmount;

        settingsMenu.SetActive(true);
        settingsMenuOpened = true;
    }

    public void CloseSoundMenu()
    {
        settingsMenu.SetActive(false);
        settingsMenuOpened = false;
    }

    /// <summary>
    /// Copies all four sliders into saveLoad, whichever one changed, then refreshes the muted icons
    /// and has the music manager apply the volumes.
    /// </summary>
    public void SoundVolumeChanged()
    {
        GameManager.instance.saveLoad.soundVolume = soundSlider.value;
        GameManager.instance.saveLoad.musicVolume = musicSlider.value;
        GameManager.instance.saveLoad.screenShakeAmount = screenShakeSlider.value;
        GameManager.instance.saveLoad.cameraLeadAmount = cameraLeadSlider.value;

        if (GameManager.instance.saveLoad.soundVolume <= 0)
        {
            soundMutedImage.enabled = true;
        }
        else
        {
            soundMutedImage.enabled = false;
        }

        if (GameManager.instance.saveLoad.musicVolume <= 0)
        {
            musicMutedImage.enabled = true;
        }
        else
        {
            musicMutedImage.enabled = false;
        }

        GameManager.instance.musicManager.SetSoundVolume();
    }

    public void OpenExitMenu()
    {
        if(!pauseMenuOpened) { return;}
        exitMenu.SetActive(true);
        exitMenuOpened = true;
    }

    public void CloseExitMenu()
    {
        exitMenu.SetActive(false);
        exitMenuOpened = false;
    }

    /// <summary>
    /// Restores normal time, since opening the pause menu stopped it, and clears the saved-run and
    /// quick-restart flags before CheckForNewThings runs.
    /// </summary>
    public void AbandonRun()
    {
        Time.timeScale = 1;

        GameManager.instance.saveLoad.hasSavedRun = false;
        GameManager.instance.quickRestart = false;

        GameManager.instance.CheckForNewThings();
    }

    public void SaveAndQuit()
    {
        Time.timeScale = 1;

        // The run is saved and marked resumable only when runSettings exists; the welcome screen
        // loads either way.
        if (GameManager.instance.runSettings)
        {
            GameManager.instance.runSettings.SaveRunSettings();
            GameManager.instance.saveLoad.hasSavedRun = true;
        }

        GameManager.instance.musicManager.ChangeSnapShot(1, 1f);
        GameManager.instance.musicManager.ChangeClip("MenuMusic", 1f);
        GameManager.instance.LoadLevel("WelcomeScreen");
    }

    /// <summary>
    /// Marks the game paused, claims cursor slot 0 and stops time. It then refreshes the coin count
    /// and gem slots from runSettings, which must not be null here.
    /// </summary>
    public void OpenPauseMenu()
    {
        GameManager.instance.gameIsPaused = true;
        OpenGamepadCursor(true, 0);

        Time.timeScale = 0;
        myAnim.SetInteger("ActionNum", 1);

        coinText.text = GameManager.instance.runSettings.coins.ToString();

        for (int i = 0; i < GameManager.instance.runSettings.equipedGems.Length; i++)
        {
            // A negative entry means an empty slot and hides that image. Filled slots re-show
            // their image, and gemImages must be at least as long as equipedGems.
            if(GameManager.instance.runSettings.equipedGems[i] > -1)
            {
                gemImages[i].gameObject.SetActive(true);
                gemImages[i].sprite = GameManager.instance.gemSprites[GameManager.instance.runSettings.equipedGems[i]];
            }
            else
            {
                gemImages[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Only starts the close animation, a faster one when fastUnpause is set, and releases cursor
    /// slot 0; time stays stopped until UnpauseFinal.
    /// </summary>
    public void ClosePauseMenu()
    {
        myAnim.SetInteger("ActionNum", 0);
        if(fastUnpause)
        {
            myAnim.SetInteger("ActionNum2", 2);
        }
        else
        {
            myAnim.SetInteger("ActionNum2", 1);
        }
        OpenGamepadCursor(false, 0);
    }

    /// <summary>
    /// Ends a pause: clears the paused flag and isClosing, restores time and resets the second
    /// animator integer.
    /// </summary>
    public void UnpauseFinal()
    {
        GameManager.instance.gameIsPaused = false;
        Time.timeScale = 1;
        isClosing = false;
        myAnim.SetInteger("ActionNum2", 0);
    }
}
