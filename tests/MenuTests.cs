// J3 title screen, J4 language, J5 settings, J6 display, J7 key rebinding and J8 pause menu, through the objects that
// the welcome screen's and a run's menus hold.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.SimpleLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds only the objects its checks reach, mostly while they are inactive, then drives
/// them through the input actions or the methods their buttons and events call in a scene.
/// </summary>
public class MenuTests : EngineTest
{
    // ---- the scene's objects ----

    static T Make<T>(string name, Component parent = null) where T : Component
    {
        // Make creates a named object holding a single new component of type T.
        var go = new GameObject(name);
        // The check uses Unity's bool conversion of a Component, so a null parent leaves the
        // object at the scene root.
        if (parent) go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Hidden returns an inactive child object for a submenu; the menu code opens it by activating
    /// it, which the tests check through activeSelf.
    /// </summary>
    static GameObject Hidden(string name, Component parent)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent.transform);
        return go;
    }

    static Slider NewSlider(string name, float max, UnityAction<float> onChange = null)
    {
        var slider = Make<Slider>(name);
        slider.maxValue = max;
        // The handler is attached as a listener, so setting value in a test runs it just as a
        // scene slider's event would.
        if (onChange != null) slider.onValueChanged.AddListener(onChange);
        return slider;
    }

    /// <summary>The GameManager object with the parts that starting or going on with a run reaches (music tracks, coins, pools).</summary>
    static GameManager NewRunGameManager(Action<GameManager> beforeAwake = null) => NewGameManager(gm =>
    {
        // The caller's changes run first, then four music tracks and a Pooler are added; all of
        // this happens before GameManager's Awake, since it runs in the beforeAwake callback.
        beforeAwake?.Invoke(gm);
        gm.musicManager.gameMusic = Enumerable.Range(0, 4).Select(i => ScriptableObject.CreateInstance<IntroloopAudio>()).ToArray();
        gm.gameObject.AddComponent<Pooler>();
    });

    /// <summary>The pause menu of a run scene, with its exit (abandon / save and quit) and settings submenus.</summary>
    static PauseMenu NewPauseMenu()
    {
        // The root stays inactive while its fields are filled and is activated only at the end, so
        // the menu's start-up code finds every reference set.
        var root = new GameObject("PauseMenu");
        root.SetActive(false);
        var menu = root.AddComponent<PauseMenu>();
        menu.soundMutedImage = Make<Image>("SoundMuted", menu);
        menu.musicMutedImage = Make<Image>("MusicMuted", menu);
        menu.coinText = Make<Text>("Coins", menu);
        menu.myAnim = root.AddComponent<Animator>();
        menu.audio = root.AddComponent<AudioSource>();
        menu.gemImages = Enumerable.Range(0, 4).Select(i => Make<Image>("Gem" + i, menu)).ToArray();
        menu.gamepadCursorControl = Hidden("GamepadCursor", menu);
        menu.exitMenu = Hidden("ExitMenu", menu);
        menu.settingsMenu = Hidden("SettingsMenu", menu);
        // All four sliders, including shake and camera lead, call the same SoundVolumeChanged
        // handler whenever any of them moves.
        menu.soundSlider = NewSlider("Sound", 20, _ => menu.SoundVolumeChanged());
        menu.musicSlider = NewSlider("Music", 20, _ => menu.SoundVolumeChanged());
        menu.screenShakeSlider = NewSlider("ScreenShake", 2, _ => menu.SoundVolumeChanged());
        menu.cameraLeadSlider = NewSlider("CameraLead", 2, _ => menu.SoundVolumeChanged());
        root.SetActive(true);
        return menu;
    }

    static PlayerPrefsChanger NewPrefsChanger(string key, int startingInt, Slider slider = null, Toggle toggle = null)
    {
        var go = new GameObject(key);
        // The object stays inactive so the private fields can be set by reflection before the
        // changer's own start-up code reads them; the caller activates it later.
        go.SetActive(false);
        var changer = go.AddComponent<PlayerPrefsChanger>();
        Set(changer, "playerPrefsKey", key);
        Set(changer, "startingInt", startingInt);
        Set(changer, "slider", slider);
        Set(changer, "toggle", toggle);
        // Either control may be null, and only the ones passed get a listener.
        slider?.onValueChanged.AddListener(_ => changer.SliderChange());
        toggle?.onValueChanged.AddListener(_ => changer.ToggleChange());
        return changer;
    }

    /// <summary>A [SerializeField] private field, as the scene sets it.</summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// The active scene's name, read after Engine.RunUntil to see where a level load ended.
    /// </summary>
    static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>
    /// The result of GetFloat is ignored, so a parameter the mixer does not expose reads as 0.
    /// </summary>
    static float Mixer(GameManager gm, string name) { gm.musicManager.mixer.GetFloat(name, out var v); return v; }

    // ---- J3 title screen ----

    [Fact]
    public void TitleScreenOpensButtonsOnInputAndContinuesTheSavedRun()
    {
        var gm = NewRunGameManager();
        gm.saveLoad.tutorialNum = 2;
        gm.saveLoad.hasSavedRun = true;
        var title = FirstScene.CreateWelcomeScreen(out var playText);
        // Two frames let the welcome screen read the save and set the play button's text.
        Frames(2);
        Assert.Equal("Continue", playText.text);
        Assert.All(title.buttons, b => Assert.False(b.gameObject.activeSelf));

        // Any press hides the press-any-button text, but the buttons appear in steps: the third is
        // still hidden after one frame, and all of them are shown after 0.3 seconds.
        Input.Press();
        Frames(1);
        Assert.False(title.pressAnyButtonText.activeSelf);
        Assert.False(title.buttons[2].gameObject.activeSelf);
        Engine.Seconds(0.3f);
        Assert.All(title.buttons, b => Assert.True(b.gameObject.activeSelf));

        // Clicking Play makes every button non-interactable, so no second click can start another
        // load; with tutorial step 2 and a saved run, it continues into LevelSelect.
        title.buttons[0].onClick.Invoke();
        Assert.All(title.buttons, b => Assert.False(b.interactable));
        Assert.True(Engine.RunUntil(() => Scene == "LevelSelect", 60));
        Frames(2);
        // GameManager clears levelLoading once the load has finished.
        Assert.False(gm.levelLoading);
    }

    /// <summary>
    /// Without a saved run, Play routes by tutorial progress: step 0 goes to CutScenes, step 1 to
    /// Tutorial and step 2 to LockerScene. The first test shows a saved run going to LevelSelect
    /// instead.
    /// </summary>
    [Theory]
    [InlineData(0, false, "CutScenes")]
    [InlineData(1, false, "Tutorial")]
    [InlineData(2, false, "LockerScene")]
    public void PlayRoutesByTutorialProgressAndSavedRun(int tutorialNum, bool savedRun, string scene)
    {
        var gm = NewRunGameManager();
        gm.saveLoad.tutorialNum = tutorialNum;
        gm.saveLoad.hasSavedRun = savedRun;
        var title = FirstScene.CreateWelcomeScreen(out var playText);
        Frames(2);
        Assert.Equal(savedRun, playText.text == "Continue");

        title.StartGame();
        Assert.True(Engine.RunUntil(() => Scene == scene, 60));
    }

    [Fact]
    public void PrologueBuildStartsASavedRunPastLevelTwoAfresh()
    {
        // isPrologue is set in beforeAwake so it is already in place when Awake loads the save; a
        // saved run at level 3 is then reset to level 1 with no relics and no dungeon levels.
        var gm = NewRunGameManager(g => g.isPrologue = true);
        gm.saveLoad.hasSavedRun = true;
        gm.runSettings.levelNumber = 3;
        gm.runSettings.currentRelics = new List<int> { 5 };
        FirstScene.CreateWelcomeScreen(out _);
        Frames(1);
        Assert.Equal(1, gm.runSettings.levelNumber);
        Assert.Empty(gm.runSettings.currentRelics);
        Assert.Empty(gm.runSettings.dungeonLevels);
    }

    // ---- J4 language ----

    [Fact]
    public void LanguageButtonsSetTheLanguageAndEveryLocalizedPartFollows()
    {
        NewGameManager();
        // The localization object is added as the scene holds it, before any localized text looks
        // up its key.
        new GameObject("Localization").AddComponent<Example>();
        // The menu stays inactive until every localized part exists, so activating it at the end
        // updates them all in one go.
        var menu = new GameObject("LanguageMenu");
        menu.SetActive(false);
        var changer = menu.AddComponent<LocalizationChanger>();
        changer.updateTextsEvent = new UnityEvent();
        var text = Make<Text>("SettingsTitle");
        text.gameObject.AddComponent<LocalizedText>().LocalizationKey = "Menu.Settings";
        var tmp = Make<TextMeshProUGUI>("AbandonTitle");
        tmp.gameObject.AddComponent<LocalizedTextMeshPro>().LocalizationKey = "Menu.AbandonRun";
        var dropdown = Make<Dropdown>("VanishTime");
        dropdown.captionText = Make<Text>("Caption", dropdown);
        dropdown.options = new List<Dropdown.OptionData> { new Dropdown.OptionData("-"), new Dropdown.OptionData("10") };
        dropdown.gameObject.AddComponent<LocalizedDropdown>().LocalizationKeys = new[] { "Menu.SettingsNeverTime" };
        var logo = Make<LocalizeImage>("Logo");
        logo.englishImage = Make<Image>("English", logo);
        logo.chineseImage = Make<Image>("Chinese", logo);
        // The logo follows the language only through this listener on updateTextsEvent.
        changer.updateTextsEvent.AddListener(logo.UpdateLocalization);
        menu.SetActive(true);
        Frames(1);
        Assert.True(logo.englishImage.enabled);
        Assert.False(logo.chineseImage.enabled);

        // The texts are emptied first, so the German values asserted below can only come from
        // ChangeToGerman rewriting them.
        text.text = tmp.text = dropdown.captionText.text = "";
        changer.ChangeToGerman();
        Assert.Equal("German", LocalizationManager.Language);
        Assert.Equal("German", PlayerPrefs.GetString("CurrentLanguage"));
        Assert.Equal("Einstellungen", text.text);
        Assert.Equal("Durchgang abbrechen", tmp.text);
        // Only option 0 has a key in LocalizationKeys; it becomes "Nie", and the caption copies
        // the selected option.
        Assert.Equal("Nie", dropdown.options[0].text);
        Assert.Equal(dropdown.options[0].text, dropdown.captionText.text);

        changer.ChangeToTraditionalChinese();
        Assert.True(logo.chineseImage.enabled);
        Assert.False(logo.englishImage.enabled);
        // Changing the language leaves the language menu open and does not write
        // FirstLocalizationSet.
        Assert.True(menu.activeSelf);
        Assert.False(PlayerPrefs.HasKey("FirstLocalizationSet"));

        // A new start: the title screen takes the saved language.
        Engine.Reset(DataFolder, "Test");
        NewGameManager();
        FirstScene.CreateWelcomeScreen(out _);
        Frames(1);
        Assert.Equal("Traditional Chinese", LocalizationManager.Language);
    }

    // ---- J5 settings ----

    static Slider SliderOf(PlayerPrefsChanger c) => (Slider)Field(c, "slider");
    static Toggle ToggleOf(PlayerPrefsChanger c) => (Toggle)Field(c, "toggle");
    static object Field(object target, string field) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

    /// <summary>The settings screen: volume, shake and lead sliders, mouse aim, and the PlayerPrefs controls.</summary>
    static SettingsSmallMenu NewSettingsMenu(out MouseAimToggle mouse, out PlayerPrefsChanger zoom, out PlayerPrefsChanger pixel,
        out PlayerPrefsChanger debris, out PlayerPrefsChanger opacity)
    {
        var root = new GameObject("SettingsSmallMenu");
        root.SetActive(false);
        var settings = root.AddComponent<SettingsSmallMenu>();
        settings.soundSlider = NewSlider("Sound", 20, _ => settings.SoundVolumeChanged());
        settings.musicSlider = NewSlider("Music", 20, _ => settings.SoundVolumeChanged());
        settings.screenShakeSlider = NewSlider("ScreenShake", 2, _ => settings.SoundVolumeChanged());
        settings.cameraLeadSlider = NewSlider("CameraLead", 2, _ => settings.SoundVolumeChanged());
        mouse = root.AddComponent<MouseAimToggle>();
        mouse.mouseToggle = Make<Toggle>("MouseAim", settings);
        // The zoom slider runs from 0 to 9 and starts at 0, while pixel perfect starts on (1);
        // each changer holds the other so that changing one can reset the other.
        zoom = NewPrefsChanger("CameraZoom", 0, slider: NewSlider("Zoom", 9));
        pixel = NewPrefsChanger("PixelPerfectCamera", 1, toggle: Make<Toggle>("PixelPerfect"));
        zoom.pixelPerfectChanger = pixel;
        pixel.cameraZoomChanger = zoom;
        // The debris fade time starts at 10 and the attack indicator opacity at 6, each on a
        // slider from 0 to 10.
        debris = NewPrefsChanger("PropDebrisVanishTime", 10, slider: NewSlider("Debris", 10));
        opacity = NewPrefsChanger("EnemyAttackIndicatorOpacity", 6, slider: NewSlider("Opacity", 10));
        root.SetActive(true);
        // The changers are activated only after the root and after their links to each other are
        // set.
        foreach (var c in new[] { zoom, pixel, debris, opacity }) c.gameObject.SetActive(true);
        return settings;
    }

    /// <summary>A run scene's camera with its pixel-perfect part and the UI camera.</summary>
    static CameraController NewCamera()
    {
        // The camera stays inactive until its Camera, pixel-perfect part and UI camera are
        // attached, starting from an orthographic size of 5.625.
        var go = new GameObject("Main Camera");
        go.SetActive(false);
        var cam = go.AddComponent<CameraController>();
        cam.mainCamera = go.AddComponent<Camera>();
        cam.mainCamera.orthographic = true;
        cam.mainCamera.orthographicSize = 5.625f;
        cam.pixelCameras = new[] { go.AddComponent<PixelPerfectCamera>() };
        cam.inGameUICamera = Make<Camera>("UICamera", cam);
        go.SetActive(true);
        return cam;
    }

    [Fact]
    public void SettingsAreKeptAndAppliedWhereReadAndAgainAtANewStart()
    {
        var gm = NewGameManager();
        var settings = NewSettingsMenu(out var mouse, out var zoom, out var pixel, out var debris, out var opacity);
        Frames(2);
        // The defaults before any change are sound 20, camera lead 1, mouse aim on and pixel
        // perfect on.
        Assert.Equal(20, settings.soundSlider.value);
        Assert.Equal(1, settings.cameraLeadSlider.value);
        Assert.True(mouse.mouseToggle.isOn);
        Assert.True(ToggleOf(pixel).isOn);

        settings.soundSlider.value = 10;
        settings.musicSlider.value = 0;
        settings.screenShakeSlider.value = 0.5f;
        settings.cameraLeadSlider.value = 2;
        mouse.MouseToggleClick();
        SliderOf(zoom).value = 3;
        SliderOf(debris).value = 2;
        SliderOf(opacity).value = 3;
        // Sound slider 10 of 20 gives -20 on EffectsVolume and -21 on EffectsThreshold, and music
        // slider 0 gives -200 on MusicVolume.
        Assert.Equal(-20, Mixer(gm, "EffectsVolume"));
        Assert.Equal(-21, Mixer(gm, "EffectsThreshold"));
        Assert.Equal(-200, Mixer(gm, "MusicVolume"));
        Assert.Equal(0.5f, gm.saveLoad.screenShakeAmount);
        Assert.Equal(2, gm.saveLoad.cameraLeadAmount);
        Assert.False(gm.saveLoad.mouseAimEnabled);
        Assert.False(mouse.mouseToggle.isOn);
        // Moving the zoom slider to 3 turned pixel perfect off, both on the toggle and in
        // PlayerPrefs as 0.
        Assert.False(ToggleOf(pixel).isOn);
        Assert.Equal(0, PlayerPrefs.GetInt("PixelPerfectCamera"));

        // Applied where read: the camera's size, the debris fade, the attack arrow's opacity.
        var cam = NewCamera();
        // The arrow and debris objects are made inactive so their private sprite references can be
        // set first; they read the settings when activated.
        var arrowObject = new GameObject("AttackArrow");
        arrowObject.SetActive(false);
        Set(arrowObject.AddComponent<AttackDirectionArrow>(), "sprite", arrowObject.AddComponent<SpriteRenderer>());
        arrowObject.SetActive(true);
        var debrisObject = new GameObject("Debris");
        debrisObject.SetActive(false);
        var piece = debrisObject.AddComponent<PropDebris>();
        piece.spriteRenderer = debrisObject.AddComponent<SpriteRenderer>();
        debrisObject.SetActive(true);
        Frames(2);
        // Zoom 3 takes the orthographic size from 5.625 to 7 and disables the pixel-perfect
        // camera; opacity slider 3 of 10 gives the arrow an alpha of 0.3.
        Assert.Equal(7f, cam.mainCamera.orthographicSize);
        Assert.False(cam.pixelCameras[0].enabled);
        Assert.False(cam.pixelCameras[0].upscaleRT);
        Assert.Equal(0.3f, arrowObject.GetComponent<SpriteRenderer>().color.a, 3);
        Assert.Equal(1f, piece.spriteRenderer.color.a);
        // With the fade time set to 2, the debris is fully transparent after 3.5 seconds.
        Engine.Seconds(3.5f);
        Assert.Equal(0f, piece.spriteRenderer.color.a);
        // Save writes the save data, so the restart below finds mouse aim still off and the chosen
        // volumes.
        gm.saveLoad.Save();

        // A new start: the saved volumes reach the mixer and the saved zoom the camera.
        Engine.Reset(DataFolder, "Test");
        gm = NewGameManager();
        cam = NewCamera();
        Frames(2);
        Assert.Equal(-20, Mixer(gm, "EffectsVolume"));
        Assert.Equal(-200, Mixer(gm, "MusicVolume"));
        Assert.False(gm.saveLoad.mouseAimEnabled);
        Assert.Equal(7f, cam.mainCamera.orthographicSize);
    }

    [Fact]
    public void PixelPerfectOnPutsTheZoomBackToZero()
    {
        var gm = NewGameManager();
        // Zoom 4 with pixel perfect off is stored before the menu and camera start, and it reaches
        // gm.camSizeMode as 4.
        PlayerPrefs.SetInt("CameraZoom", 4);
        PlayerPrefs.SetInt("PixelPerfectCamera", 0);
        NewSettingsMenu(out _, out var zoom, out var pixel, out _, out _);
        var cam = NewCamera();
        Frames(2);
        Assert.Equal(4, gm.camSizeMode);

        // Turning pixel perfect on sets the zoom slider, camSizeMode and the CameraZoom pref to 0
        // at once and enables the pixel camera; upscaleRT follows only after further frames.
        ToggleOf(pixel).isOn = true;
        Assert.Equal(0, SliderOf(zoom).value);
        Assert.Equal(0, gm.camSizeMode);
        Assert.Equal(0, PlayerPrefs.GetInt("CameraZoom"));
        Assert.True(cam.pixelCameras[0].enabled);
        Frames(2);
        Assert.True(cam.pixelCameras[0].upscaleRT);
    }

    [Fact]
    public void PauseMenuSoundMenuOpensOnlyWhilePausedAndShowsMute()
    {
        var gm = NewGameManager();
        // A saved music volume of 0 makes the pause menu show the music mute image as it starts.
        gm.saveLoad.musicVolume = 0;
        var pause = NewPauseMenu();
        var events = Make<EventSystem>("EventSystem");
        var sound = pause.settingsMenu.AddComponent<SoundSettingsMenu>();
        sound.pauseMenu = pause;
        sound.soundSlider = pause.soundSlider;
        Frames(1);
        Assert.True(pause.musicMutedImage.enabled);
        Assert.False(pause.soundMutedImage.enabled);

        // Before the game is paused, OpenSoundMenu leaves the settings menu closed.
        pause.OpenSoundMenu();
        Assert.False(pause.settingsMenu.activeSelf);
        gm.playerInput.actions["Pause"].Press();
        Frames(1);
        pause.OpenSoundMenu();
        Assert.True(pause.settingsMenuOpened);
        Assert.Equal(20, pause.soundSlider.value);
        // SelectNoButton selects the sound slider only after a frame.
        sound.SelectNoButton();
        Frames(1);
        Assert.Same(pause.soundSlider.gameObject, events.currentSelectedGameObject);

        pause.soundSlider.value = 0;
        pause.musicSlider.value = 5;
        // Sound 0 shows its mute image and gives -200, while music 5 hides its mute image and
        // gives -30 on MusicVolume.
        Assert.True(pause.soundMutedImage.enabled);
        Assert.False(pause.musicMutedImage.enabled);
        Assert.Equal(-200, Mixer(gm, "EffectsVolume"));
        Assert.Equal(-30, Mixer(gm, "MusicVolume"));

        // Cancel backs out of the sound menu and leaves the pause menu open.
        gm.playerInput.actions["Cancel"].Press();
        Frames(1);
        Assert.False(pause.settingsMenu.activeSelf);
        // Time stays stopped because Cancel only backed out of the sound menu.
        Assert.Equal(0, Time.timeScale);
    }

    // ---- J6 display ----

    static ResolutionDropdown NewDisplaySettings(out DisplayDropdown display)
    {
        var root = new GameObject("DisplaySettings");
        root.SetActive(false);
        var resolution = root.AddComponent<ResolutionDropdown>();
        resolution.resolutionDropdown = Make<TMP_Dropdown>("Resolution", resolution);
        resolution.resolutionDropdown.captionText = Make<TextMeshProUGUI>("Caption", resolution.resolutionDropdown);
        // Each dropdown's change calls SetResolution with that dropdown, as a scene's event
        // binding would.
        resolution.resolutionDropdown.onValueChanged.AddListener(_ => resolution.SetResolution(resolution.resolutionDropdown));
        // An out parameter cannot be used inside a lambda, so the listener below captures the
        // local copy named shown.
        var shown = display = root.AddComponent<DisplayDropdown>();
        display.displayDropdown = Make<TMP_Dropdown>("Display", resolution);
        display.displayDropdown.captionText = Make<TextMeshProUGUI>("Caption", display.displayDropdown);
        display.displayDropdown.onValueChanged.AddListener(_ => shown.SetResolution(shown.displayDropdown));
        display.resolutionDropdown = resolution;
        root.SetActive(true);
        return resolution;
    }

    [Fact]
    public void DisplayChoicesAreListedAppliedSavedAndAppliedAgainAtTheNextStart()
    {
        // The screen is set to 1920 x 1080 first, so that size is the one selected (index 2) and
        // stored in the Resolution pref.
        Screen.SetResolution(1920, 1080, true);
        NewGameManager();
        new GameObject("Localization").AddComponent<Example>();
        var resolution = NewDisplaySettings(out var display);
        Frames(1);
        Assert.Equal(new[] { "1280 x 720", "1600 x 900", "1920 x 1080", "2560 x 1440" }, resolution.resolutionDropdown.options.Select(o => o.text));
        Assert.Equal("1920 x 1080", resolution.resolutionDropdown.captionText.text);
        Assert.Equal(2, PlayerPrefs.GetInt("Resolution"));
        Assert.Equal(new[] { "Display 1", "Display 2" }, display.displayDropdown.options.Select(o => o.text));
        Assert.Equal(0, display.displayDropdown.value);
        // The default of -1 separates an unset UnitySelectMonitor from one stored as 0.
        Assert.Equal(0, PlayerPrefs.GetInt("UnitySelectMonitor", -1));

        // Index 1 applies 1600 x 900 at once; choosing display 2 afterwards keeps that resolution
        // and stores monitor 1.
        resolution.resolutionDropdown.value = 1;
        Assert.Equal(1600, Screen.width);
        Assert.Equal(900, Screen.height);
        display.displayDropdown.value = 1;
        Assert.Equal(1, PlayerPrefs.GetInt("UnitySelectMonitor"));
        Assert.Equal(1, PlayerPrefs.GetInt("Resolution"));
        Assert.Equal(1600, Screen.width);

        // The next start: the window opens at the monitor's size, the splash screen applies the saved one.
        Engine.Reset(DataFolder, "Test");
        // The restart opens the window at 1920 x 1080 again, and only the splash screen's start-up
        // brings it back to the saved 1600.
        Screen.SetResolution(1920, 1080, true);
        NewGameManager();
        FirstScene.CreateSplashScreen(out _);
        Frames(1);
        Assert.Equal(1600, Screen.width);
        resolution = NewDisplaySettings(out display);
        Frames(1);
        Assert.Equal("1600 x 900", resolution.resolutionDropdown.captionText.text);
        Assert.Equal("Display 2", display.displayDropdown.captionText.text);
    }

    // ---- J7 key rebinding ----

    static ButtonControlIcon NewKeyIcon(InputAction action, out RectTransform frame)
    {
        // The object stays inactive until the size control is linked to the label and frame, so
        // the first refresh sizes the frame.
        var go = new GameObject(action.name + "Key");
        go.SetActive(false);
        var icon = go.AddComponent<ButtonControlIcon>();
        icon.actionRef = InputActionReference.Create(action);
        icon.buttonText = Make<TextMeshProUGUI>("Label", icon);
        var size = go.AddComponent<KeyBindSizeControl>();
        frame = Make<RectTransform>("Frame", icon);
        Set(size, "keyText", icon.buttonText);
        Set(size, "keyFrame", frame);
        // The frame's width follows the key label: "LMB" gives 30, "Left Shift" 100 and the
        // gamepad's "X" 20.
        Set(icon, "sizeControl", size);
        go.SetActive(true);
        return icon;
    }

    static RebindSaveLoad NewControlsMenu(InputActionAsset actions)
    {
        var go = new GameObject("ControlsMenu");
        go.SetActive(false);
        var rebind = go.AddComponent<RebindSaveLoad>();
        rebind.actions = actions;
        go.SetActive(true);
        return rebind;
    }

    [Fact]
    public void RebindIsSavedRestoredAtANewStartAndShownOnTheKeyIcon()
    {
        var gm = NewGameManager();
        var controls = NewControlsMenu(gm.playerInput.actions);
        var icon = NewKeyIcon(gm.playerInput.actions["Attack"], out var frame);
        Frames(1);
        Assert.Equal("LMB", icon.buttonText.text);
        Assert.Equal(30, frame.sizeDelta.x);

        // The override replaces binding 0 of Attack; disabling the controls menu is the step that
        // writes the rebinds string to PlayerPrefs.
        gm.playerInput.actions["Attack"].ApplyBindingOverride(0, "<Keyboard>/leftShift");
        controls.gameObject.SetActive(false);
        Assert.Contains("<Keyboard>/leftShift", PlayerPrefs.GetString("rebinds"));
        // Toggling the icon's object refreshes its label, whereas switching the control scheme
        // below updates it without a toggle.
        icon.gameObject.SetActive(false);
        icon.gameObject.SetActive(true);
        Assert.Equal("Left Shift", icon.buttonText.text);
        Assert.Equal(100, frame.sizeDelta.x);
        gm.playerInput.SwitchCurrentControlScheme("Gamepad");
        Assert.Equal("X", icon.buttonText.text);
        Assert.Equal(20, frame.sizeDelta.x);

        // A new start applies the override before any menu opens.
        Engine.Reset(DataFolder, "Test");
        // Creating GameManager alone applies the saved override, before any menu exists.
        gm = NewGameManager();
        Assert.Equal("<Keyboard>/leftShift", gm.playerInput.actions["Attack"].bindings[0].effectivePath);
        icon = NewKeyIcon(gm.playerInput.actions["Attack"], out _);
        Frames(1);
        Assert.Equal("Left Shift", icon.buttonText.text);

        // ResetBindings on the GameManager's RebindSaveLoad deletes the rebinds key and returns
        // Attack to the left mouse button.
        gm.GetComponent<RebindSaveLoad>().ResetBindings();
        Assert.False(PlayerPrefs.HasKey("rebinds"));
        Assert.Equal("<Mouse>/leftButton", gm.playerInput.actions["Attack"].bindings[0].effectivePath);
    }

    // ---- J8 pause menu ----

    [Fact]
    public void PauseMenuPausesResumesAndSaveAndQuitLeavesARunToContinue()
    {
        var gm = NewGameManager();
        gm.saveLoad.tutorialNum = 2;
        // A dungeon level list is set so that save and quit has a run to write and the restart can
        // read it back.
        gm.runSettings.dungeonLevels = new List<int[]> { new[] { 1, 2, 3, 4, 5, 6, 7 } };
        gm.runSettings.coins = 12;
        // Gem slot 0 holds gem 3 and shows its sprite; a slot holding -1 has its image hidden.
        gm.runSettings.equipedGems = new[] { 3, -1, -1, -1 };
        var pause = NewPauseMenu();
        var events = Make<EventSystem>("EventSystem");
        var confirm = pause.exitMenu.AddComponent<AbandonRunConfirm>();
        confirm.pauseMenu = pause;
        confirm.noButton = Make<Button>("No", confirm);
        Frames(1);

        // Pausing stops time, shows the coins and gems, opens the gamepad cursor and sets
        // ActionNum to 1.
        gm.playerInput.actions["Pause"].Press();
        Frames(1);
        Assert.Equal(0, Time.timeScale);
        Assert.True(gm.gameIsPaused);
        Assert.Equal("12", pause.coinText.text);
        Assert.Same(gm.gemSprites[3], pause.gemImages[0].sprite);
        Assert.False(pause.gemImages[1].gameObject.activeSelf);
        Assert.True(pause.gamepadCursorControl.activeSelf);
        Assert.Equal(1, pause.myAnim.GetInteger("ActionNum"));

        // Cancel starts the closing animation through ActionNum2 and hides the cursor, but time
        // stays stopped until UnpauseFinal.
        gm.playerInput.actions["Cancel"].Press();
        Frames(1);
        Assert.Equal(1, pause.myAnim.GetInteger("ActionNum2"));
        Assert.False(pause.gamepadCursorControl.activeSelf);
        Assert.Equal(0, Time.timeScale);
        // Pressing Pause while the menu is closing sets ActionNum back to 0.
        gm.playerInput.actions["Pause"].Press();
        Frames(1);
        Assert.Equal(0, pause.myAnim.GetInteger("ActionNum"));
        pause.UnpauseFinal();
        Assert.Equal(1, Time.timeScale);
        Assert.False(gm.gameIsPaused);

        gm.playerInput.actions["Pause"].Press();
        Frames(1);
        pause.OpenExitMenu();
        confirm.SelectNoButton();
        Frames(1);
        Assert.True(pause.exitMenu.activeSelf);
        Assert.Same(confirm.noButton.gameObject, events.currentSelectedGameObject);

        // SaveAndQuit restores the time scale before loading the welcome screen, where Play then
        // reads Continue.
        pause.SaveAndQuit();
        Assert.Equal(1, Time.timeScale);
        Assert.True(Engine.RunUntil(() => Scene == "WelcomeScreen", 60));
        var title = FirstScene.CreateWelcomeScreen(out var playText);
        Frames(1);
        Assert.Equal("Continue", playText.text);
        // ExitGame marks the application as quit; the restart below finds both the saved run and
        // its dungeon levels.
        title.ExitGame();
        Assert.True(Application.HasQuit);

        // A new start: ExitGame saved the progress, SaveAndQuit the run.
        Engine.Reset(DataFolder, "Test");
        gm = NewGameManager();
        Assert.True(gm.saveLoad.hasSavedRun);
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, gm.runSettings.dungeonLevels[0]);
    }

    [Fact]
    public void AbandonRunDropsTheSavedRunAndLeavesTheRun()
    {
        var gm = NewGameManager();
        gm.saveLoad.hasSavedRun = true;
        var pause = NewPauseMenu();
        Frames(1);
        gm.playerInput.actions["Pause"].Press();
        Frames(1);
        pause.OpenExitMenu();
        // Abandoning restores time, clears hasSavedRun and leaves the stats counter at index 77 at
        // 1, then loads the welcome screen.
        pause.AbandonRun();
        Assert.Equal(1, Time.timeScale);
        Assert.False(gm.saveLoad.hasSavedRun);
        Assert.Equal(1, gm.saveLoad.allStatsCounter[77]);
        Assert.True(Engine.RunUntil(() => Scene == "WelcomeScreen", 60));
    }

    [Fact]
    public void GamepadCancelDoesNotPauseAndALevelLoadClosesTheMenu()
    {
        var gm = NewGameManager();
        var pause = NewPauseMenu();
        Frames(1);
        // With the gamepad scheme, Cancel does not pause the game, so the time scale stays at 1.
        gm.playerInput.SwitchCurrentControlScheme("Gamepad");
        gm.playerInput.actions["Cancel"].Press();
        Frames(1);
        Assert.Equal(1, Time.timeScale);

        gm.playerInput.actions["Pause"].Press();
        Frames(1);
        Assert.Equal(1, pause.myAnim.GetInteger("ActionNum"));
        // Setting levelLoading closes the open menu (ActionNum 0), and Pause presses are ignored
        // while it stays set.
        gm.levelLoading = true;
        Frames(1);
        Assert.Equal(0, pause.myAnim.GetInteger("ActionNum"));
        gm.playerInput.actions["Pause"].Press();
        Frames(1);
        Assert.Equal(0, pause.myAnim.GetInteger("ActionNum"));
    }
}
