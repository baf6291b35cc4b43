// The objects of the game's first scene, created in code as the scene would hold them: the GameManager object with the
// components that its Awake and Start read, the splash screen with its two objects, and the welcome screen's title.
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Assets.SimpleLocalization;

public static class FirstScene
{
    /// <summary>The GameManager object, kept across scenes. Its Awake runs when the object is activated.</summary>
    public static GameManager CreateGameManager(System.Action<GameManager> beforeAwake = null)
    {
        var holder = new GameObject("GameManager");
        holder.SetActive(false);
        var gm = holder.AddComponent<GameManager>();
        gm.saveLoad = holder.AddComponent<SaveLoad>();
        gm.statCounter = holder.AddComponent<StatCounter>();
        gm.runSettings = ScriptableObject.CreateInstance<RunSettings>();
        gm.playerInput = holder.AddComponent<PlayerInput>();
        gm.playerInput.actions = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "PlayerControls.inputactions")));
        // The saved rebinds are applied when the object is enabled, before any menu opens.
        holder.AddComponent<RebindSaveLoad>().actions = gm.playerInput.actions;
        holder.AddComponent<Fading>();
        gm.currency = holder.AddComponent<Currency>();
        gm.powerUpManager = holder.AddComponent<PowerUpManager>();
        gm.musicManager = holder.AddComponent<MusicManager>();
        gm.musicManager.mixer = new AudioMixer();
        gm.steamIntegration = holder.AddComponent<SteamIntegration>();
        gm.twitch = holder.AddComponent<TwitchChat>();

        // The loading canvas prefab: GameManager.Awake instantiates it when no LevelLoader exists yet.
        gm.loadingCanvas = Engine.NewPrefab("LoadingCanvas");
        gm.loadingCanvas.AddComponent<Canvas>();
        gm.loadingCanvas.AddComponent<LevelLoader>();

        beforeAwake?.Invoke(gm);
        holder.SetActive(true);
        return gm;
    }

    /// <summary>The splash screen: object 0 is the first-launch language menu, object 1 the one that follows it.</summary>
    public static SplashScreen CreateSplashScreen(out LocalizationChanger languageMenu)
    {
        var splash = new GameObject("SplashScreen").AddComponent<SplashScreen>();
        var menu = new GameObject("FirstLocalizationMenu");
        menu.SetActive(false);
        menu.transform.SetParent(splash.transform);
        languageMenu = menu.AddComponent<LocalizationChanger>();
        languageMenu.firstLocalizationMenu = true;
        languageMenu.splashScreen = splash;
        foreach (var language in Languages)
        {
            var button = new GameObject(language).AddComponent<Button>();
            button.transform.SetParent(menu.transform);
            var changer = languageMenu;
            var method = typeof(LocalizationChanger).GetMethod("ChangeTo" + language.Replace("Brazilian Portuguese", "BrazPort").Replace(" ", ""));
            button.onClick.AddListener(() => method.Invoke(changer, null));
            if (languageMenu.firstButton == null) languageMenu.firstButton = button;
        }
        var next = new GameObject("PressAnyKey");
        next.SetActive(false);
        next.transform.SetParent(splash.transform);
        splash.objects = new[] { menu, next };
        // The scene reads the sheet before the texts localize (Example.Awake in the scene).
        new GameObject("Localization").AddComponent<Example>();
        return splash;
    }

    /// <summary>The welcome screen: the prompt, Play (StartGame), Settings and Exit (ExitGame), hidden until input.</summary>
    public static WelcomeScreenButton CreateWelcomeScreen(out TextMeshProUGUI playText)
    {
        var root = new GameObject("WelcomeScreen");
        root.SetActive(false);
        var title = root.AddComponent<WelcomeScreenButton>();
        title.audioSource = root.AddComponent<AudioSource>();
        title.pressAnyButtonText = new GameObject("PressAnyButton");
        title.buttons = new[] { "Play", "Settings", "Exit" }.Select(n =>
        {
            var button = new GameObject(n);
            button.SetActive(false);
            button.transform.SetParent(root.transform);
            return button.AddComponent<Button>();
        }).ToArray();
        title.buttons[0].onClick.AddListener(title.StartGame);
        title.buttons[2].onClick.AddListener(title.ExitGame);
        playText = title.buttons[0].gameObject.AddComponent<TextMeshProUGUI>();
        title.playButtonTextLocalizer = title.buttons[0].gameObject.AddComponent<LocalizedTextMeshPro>();
        root.SetActive(true);
        return title;
    }

    public static readonly string[] Languages =
        { "English", "Brazilian Portuguese", "Spanish", "German", "Simplified Chinese", "Japanese", "Traditional Chinese", "Korean" };
}
