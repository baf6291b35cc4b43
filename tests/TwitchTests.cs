// J55-J58 Twitch chat: the connection menu and the chat commands, against the local chat server (stubs/Twitch).
using System;
using System.Linq;
using System.Threading;
using TMPro;
using Twitch;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Tests of Twitch chat against a local ChatServer, one per test instance, which is disposed
/// together with the test.
/// </summary>
public class TwitchTests : EngineTest, IDisposable
{
    readonly ChatServer server = new ChatServer();

    /// <summary>
    /// "new" hides the base Dispose, so this method disposes the chat server first and then runs
    /// the base cleanup.
    /// </summary>
    public new void Dispose() { server.Dispose(); base.Dispose(); }

    /// <summary>Steps frames (a millisecond apart, as the server thread delivers) until the condition holds.</summary>
    static bool Until(Func<bool> condition) => Engine.RunUntil(() => { Thread.Sleep(1); return condition(); }, 3000);

    /// <summary>
    /// Adds the component on a new object named after the type, unless a name is given.
    /// </summary>
    static T New<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();

    /// <summary>
    /// Points the manager's Twitch client at the local server, on the loopback address and the
    /// server's port.
    /// </summary>
    GameManager NewGameManagerOnServer()
    {
        var gm = NewGameManager();
        gm.twitch.host = "127.0.0.1";
        gm.twitch.port = server.Port;
        return gm;
    }

    /// <summary>
    /// Fills each field the menu reads with a bare component: three toggles and three shadows, one
    /// pair per option, and an empty names array. The connect button is wired to TryConnect here so
    /// that clicking it can be simulated.
    /// </summary>
    static TwitchIntegrationsMenu NewMenu()
    {
        var menu = New<TwitchIntegrationsMenu>();
        menu.userNameInput = New<TMP_InputField>();
        menu.channelNameInput = New<TMP_InputField>();
        menu.OauthPasswordInput = New<TMP_InputField>();
        menu.connectButton = New<Button>();
        menu.connectButton.onClick.AddListener(menu.TryConnect);
        menu.connectButtonText = New<TextMeshProUGUI>();
        menu.errorHeaderText = New<TextMeshProUGUI>();
        menu.errorText = New<TextMeshProUGUI>();
        menu.votesNeededText = New<TextMeshProUGUI>();
        menu.nameOpacityText = New<TextMeshProUGUI>();
        menu.relicPickingTimerText = New<TextMeshProUGUI>();
        menu.enableToggles = new[] { New<Toggle>(), New<Toggle>(), New<Toggle>() };
        menu.integrationsShadows = new[] { New<Image>(), New<Image>(), New<Image>() };
        menu.namesText = new TextMeshProUGUI[0];
        return menu;
    }

    [Fact]
    public void MenuLogsInWithTypedLoginShowsErrorsAnswersPingReconnectsAndDisconnects()
    {
        var gm = NewGameManagerOnServer();
        var menu = NewMenu();
        Frames(1);
        // The server accepts only this password, so the first attempt with "oauth:wrong" must
        // fail, yet the typed login is already saved.
        server.AcceptedPassword = "oauth:right";
        menu.userNameInput.text = "StreamerName";
        menu.channelNameInput.text = "ChannelName";
        menu.OauthPasswordInput.text = "oauth:wrong";
        menu.connectButton.onClick.Invoke();
        // Until keeps stepping frames, up to its limit, because the server's answer arrives on
        // another thread.
        Assert.True(Until(() => menu.errorText.text == "Login authentication failed"));
        Assert.Equal("Something went wrong", menu.errorHeaderText.text);
        Assert.False(gm.twitch.hasConnected);
        Assert.Equal(("StreamerName", "ChannelName", "oauth:wrong"), (gm.saveLoad.twitchUsername, gm.saveLoad.twitchChannelName, gm.saveLoad.twitchPassword));

        menu.OauthPasswordInput.text = "oauth:right";
        menu.connectButton.onClick.Invoke();
        Assert.True(Until(() => gm.twitch.hasConnected));
        Frames(1);
        Assert.Equal("Disconnect", menu.connectButtonText.text);
        Assert.Contains("Connected", menu.errorHeaderText.text);
        // The server receives the nick and channel in lowercase, while the save keeps the case as
        // typed.
        Assert.Equal(("streamername", "channelname", "oauth:right"), (server.Nick, server.Channel, server.Pass));
        Assert.Contains("USER streamername 8 * :streamername", server.Received);

        // A PING from the server must be answered with a PONG.
        server.Ping();
        Assert.True(Until(() => server.Received.Contains("PONG")));

        // Dropping the connection must make the client log in a second time, with three JOIN lines
        // for the channel received in total.
        server.Drop();
        Assert.True(Until(() => server.Logins == 2 && server.Received.Count(l => l == "JOIN #channelname") == 3));
        Debug.Lines.Clear(); // the reset connection's read error is logged, as Unity logs it

        // Clicking while connected disconnects. Thirty frames later the button reads Connect, no
        // third login has happened and no exception was logged.
        menu.connectButton.onClick.Invoke();
        Assert.Equal("Disconnected", menu.errorHeaderText.text);
        Frames(30);
        Assert.Equal("Connect", menu.connectButtonText.text);
        Assert.Equal(2, server.Logins);
        Assert.DoesNotContain(Debug.Lines, l => l.Contains("Exception"));
    }

    /// <summary>The game manager with the saved Twitch options (relic picks, chat enemies, spawns), logged in to the server.</summary>
    GameManager Connected(bool picks = false, bool enemies = false, bool spawns = false)
    {
        var gm = NewGameManagerOnServer();
        // The three flags fill twitchEnabledThings in this order: relic picks, chat enemies,
        // spawns.
        gm.saveLoad.twitchEnabledThings = new[] { picks, enemies, spawns };
        gm.twitch.credentials = new TwitchCredentials { ChannelName = "channel", Username = "streamer", Password = "oauth:x" };
        // Credentials are set directly, without the menu; Connect starts the login, and the helper
        // waits until hasConnected turns true.
        gm.twitch.Connect(new CommandCollection());
        Assert.True(Until(() => gm.twitch.hasConnected));
        return gm;
    }

    /// <summary>A viewer's chat line, stepped until TwitchChat has read (and handled) it.</summary>
    void Say(string viewer, string text)
    {
        // This raw chat line is what gets logged once TwitchChat reads it. Counting its copies
        // first lets the same viewer say the same text twice and still be waited on.
        string line = $":{viewer}!{viewer}@{viewer}.tmi.twitch.tv PRIVMSG #channel :{text}";
        int before = Debug.Lines.Count(l => l == line);
        server.Say(viewer, text);
        Assert.True(Until(() => Debug.Lines.Count(l => l == line) > before));
    }

    [Fact]
    public void RelicVotesCountOncePerViewerWhileTheTreasureRoomLetsChatPick()
    {
        var gm = Connected(picks: true);
        // This vote comes before chatIsPicking is set, so it must not count.
        Say("early", "!vote1");
        gm.twitch.chatIsPicking = true; // TreasureRoom.ConfirmSelection opens the vote
        // Each viewer counts once, so anna's second vote is ignored; the command matches
        // regardless of case, and trailing text is allowed. That gives votes 1, 0 and 2.
        Say("anna", "!vote1");
        Say("anna", "!vote2");
        Say("ben", "!VOTE3");
        Say("carl", "!vote3 please");
        Assert.Equal(new[] { 1, 0, 2 }, gm.twitchRelicVotes);
        Assert.Equal(new[] { "anna", "ben", "carl" }, gm.twitch.alreadyVotedForItem);
    }

    [Fact]
    public void RelicVotesIgnoredWhenChatPicksIsOffAndForTheMissingThirdChestOfTheOutfitRoom()
    {
        var gm = Connected();
        gm.twitch.chatIsPicking = true;
        // Connected() leaves the relic-picks option off, so this vote changes nothing even though
        // chatIsPicking is set.
        gm.twitch.VoteForItem(0, "anna");
        Assert.Equal(new[] { 0, 0, 0 }, gm.twitchRelicVotes);

        gm.twitch.chatPicksRelics = true;
        // In OutfitTreasureRoom a vote for index 2 is dropped, because that room lacks a third
        // chest, while ben's vote for index 1 still counts.
        UnityEngine.SceneManagement.SceneManager.LoadScene("OutfitTreasureRoom");
        Frames(1);
        gm.twitch.VoteForItem(2, "anna");
        gm.twitch.VoteForItem(1, "ben");
        Assert.Equal(new[] { 0, 1, 0 }, gm.twitchRelicVotes);
    }

    [Fact]
    public void SpawnVotesFillTheCountersAndSpawnAtTheThreshold()
    {
        var gm = Connected(spawns: true);
        // The counters show this value as the votes needed, as "0 / 2".
        gm.saveLoad.twitchSettings[0] = 2;
        // A small scanned grid graph is set up together with the prefabs and the closet that the
        // spawns use.
        var astar = New<AstarPath>();
        ((Pathfinding.GridGraph)astar.data.AddGraph(typeof(Pathfinding.GridGraph))).SetDimensions(8, 8, 1);
        astar.Scan();
        gm.energyDrop = Engine.NewPrefab("EnergyDrop");
        var closet = New<CollectableCloset>();
        var stuff = New<TwitchSpawnsStuff>();
        stuff.counterTexts = new[] { New<TextMeshProUGUI>(), New<TextMeshProUGUI>(), New<TextMeshProUGUI>() };
        stuff.spawnZap = Engine.NewPrefab("SpawnZap");
        Frames(1);
        // On start, the spawner registers itself with the manager, and each counter begins at zero
        // out of two.
        Assert.Same(stuff, gm.twitchSpawsStuff);
        Assert.Equal("0 / 2", stuff.counterTexts[2].text);

        // Spawning is not open yet, so this command is not counted in any counter.
        Say("early", "!spawnenergy");
        Assert.False(gm.twitch.chatIsSpawning);
        // A disabled player attack, a hidden pause menu and an Instructions room are set up;
        // marking the room type as already seen lets the room start by itself.
        gm.playerAttack = New<PlayerAttack>();
        gm.playerAttack.enabled = false;
        var pause = new GameObject("PauseMenu");
        pause.SetActive(false);
        gm.pauseMenu = pause.AddComponent<PauseMenu>();
        gm.pauseMenu.gamepadCursorControl = new GameObject("GamepadCursor");
        var room = New<Instructions>();
        room.myAnim = room.gameObject.AddComponent<Animator>();
        EnemyTests.SetPrivate(room, "confirmButton", New<Button>());
        gm.saveLoad.wasGameTypeEncountered[room.roomTypeId] = true;
        Engine.Seconds(0.8f);                  // a seen room starts by itself and opens spawning
        Assert.True(gm.twitch.chatIsSpawning);
        // anna's second spawn command goes uncounted, so one counter stays at "0 / 2" while the
        // energy and enemy counters each hold one vote.
        Say("anna", "!spawnenergy");
        Say("anna", "!spawnhealth");
        Say("ben", "!spawnenemy");
        Assert.Equal(new[] { "1 / 2", "0 / 2", "1 / 2" }, stuff.counterTexts.Select(t => t.text));
        // carl's energy vote reaches the threshold of 2: the counter at index 2 returns to 0, one
        // SpawnZap appears, and after about a second one EnergyDrop sits under the closet.
        Say("carl", "!spawnenergy");
        Assert.Equal("0 / 2", stuff.counterTexts[2].text);
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("SpawnZap"));
        Engine.Seconds(1.1f);
        Assert.Single(closet.transform.Cast<Transform>(), t => t.name.StartsWith("EnergyDrop"));
    }

    [Fact]
    public void SpawnsStuffStaysOffWithoutTheOption()
    {
        // Without the spawns option, the spawner deactivates its own object and never registers
        // with the manager.
        var gm = Connected();
        var stuff = New<TwitchSpawnsStuff>();
        Frames(1);
        Assert.False(stuff.gameObject.activeSelf);
        Assert.Null(gm.twitchSpawsStuff);
    }

    [Fact]
    public void ChattersQueueOnceAsEnemyNamesShownOnASpawnedEnemyMessagesLogAndAddXp()
    {
        var gm = Connected(enemies: true);
        var rpg = New<RPGPlayer>();
        // Every chatter joins the enemy-name queue once, whatever they say. "!message" logs the
        // viewer name with the text, and "!addxp" gives the RPGPlayer 10 XP.
        Say("anna", "hello");
        Say("anna", "again");
        Say("ben", "!message good luck");
        Say("carl", "!addxp");
        Say("dora", "!dance");
        Assert.Equal(new[] { "anna", "ben", "carl", "dora" }, gm.twitch.userNamesForEnemies);
        Assert.True(Logged("ben says good luck"));
        Assert.Equal(10, rpg.CurrentXP);

        // A spawned enemy takes one queued name, shows it and moves it to the alive list, leaving
        // three names queued. When that viewer chats again, the name is not queued a second time.
        var enemy = Object.Instantiate(EnemyPrefab());
        Frames(1);
        string name = enemy.twitchNameText.text;
        Assert.Contains(name, new[] { "anna", "ben", "carl", "dora" });
        Assert.Equal(new[] { name }, gm.twitch.userNamesForEnemiesCurrentlyAlive);
        Assert.Equal(3, gm.twitch.userNamesForEnemies.Count);
        Say(name, "still here");
        Assert.Equal(3, gm.twitch.userNamesForEnemies.Count);
        Assert.DoesNotContain(Debug.Lines, l => l.Contains("Exception"));
    }

    /// <summary>A pitchfork enemy as its prefab holds it: path finding, sprite, health bar and the name text.</summary>
    static PitchforksEnemy EnemyPrefab()
    {
        new GameObject("PlayerGround");
        var prefab = Engine.NewPrefab("Enemy");
        var enemy = prefab.AddComponent<PitchforksEnemy>();
        enemy.aiPath = prefab.AddComponent<Pathfinding.AIPath>();
        enemy.destinationSetter = prefab.AddComponent<Pathfinding.AIDestinationSetter>();
        enemy.myAnim = prefab.AddComponent<Animator>();
        enemy.body2D = prefab.AddComponent<Rigidbody2D>();
        enemy.sprite = prefab.AddComponent<SpriteRenderer>();
        enemy.maxHP = 10;
        // Child makes a named prefab object under the given parent; it is used to build the
        // shadow, the slider with its Fill Area and Fill path, and the name text.
        GameObject Child(string name, Transform parent) { var c = Engine.NewPrefab(name); c.transform.SetParent(parent); return c; }
        enemy.deathShadow = Child("Shadow", prefab.transform);
        enemy.slider = Child("Slider", prefab.transform).AddComponent<Slider>();
        enemy.slider.gameObject.AddComponent<RectTransform>();
        Child("Fill", Child("Fill Area", enemy.slider.transform).transform).AddComponent<Image>();
        enemy.twitchNameText = Child("TwitchName", prefab.transform).AddComponent<TextMeshProUGUI>();
        return enemy;
    }
}
