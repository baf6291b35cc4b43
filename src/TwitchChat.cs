/*
 * Connects to Twitch chat over plain IRC, reads one incoming line per frame, and turns chat
 * messages into viewer actions. Each sender is offered a place among the enemy names, and prefixed
 * commands go to the CommandCollection, whose handlers call back into VoteForItem, VoteForSpawn
 * and JoinEnemies. Connect must run first to create the socket, reader and writer. After a
 * successful login, Update reconnects with a fresh collection if the socket drops.
 */
using System.Net.Sockets;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TwitchChat : MonoBehaviour
{
    CommandCollection _commands;
    public TcpClient _twitchClient; //used for connecting to Twitch and listening for events
    StreamReader _reader; //listen
    StreamWriter _writer; //write
    System.Threading.Tasks.Task<string> _nextLine; //the line being read in the background
    public TwitchCredentials credentials;
    public TwitchIntegrationsMenu twitchMenu;
    public bool hasConnected;
    public string host = "irc.chat.twitch.tv"; //the chat server's host
    public int port = 6667;

    [Header("TWITCH OPTIONS")]
    public bool chatPicksRelics;
    public bool chatBecomesEnemy;
    public bool chatSpawnsStuff;
    [Header("CURRENTLY ACTIVE")]
    public bool chatIsPicking;
    public bool chatIsSpawning;
    public TreasureRoom treasureRoom;
    public List<string> alreadyVotedForItem;
    public List<string> alreadyVotedForSpawn;

    public List<string> userNamesForEnemies;
    public List<string> userNamesForEnemiesCurrentlyAlive;

    private void Start()
    {
        // The three options come from twitchEnabledThings in fixed order: relic picking, chat
        // names for enemies, then chat spawning.
        chatPicksRelics = GameManager.instance.saveLoad.twitchEnabledThings[0];
        chatBecomesEnemy = GameManager.instance.saveLoad.twitchEnabledThings[1];
        chatSpawnsStuff = GameManager.instance.saveLoad.twitchEnabledThings[2];
        userNamesForEnemies = new List<string>();
    }

    private void Update()
    {
        if(_twitchClient != null && _twitchClient.Connected)
        {
            ReadChat();
        }
        else if(hasConnected && _twitchClient != null && _twitchClient.Connected == false)
        {
            Connect(new CommandCollection());
        }
    }

    public int highestPickingNum = 3;

    public void VoteForItem(int itemID, string authorName)
    {
        if (chatPicksRelics == false || chatIsPicking == false)
        {
            return;
        }
        // Vote 3 (itemID 2) is refused in the OutfitTreasureRoom scene.
        if (itemID == 2 && SceneManager.GetActiveScene().name == "OutfitTreasureRoom")
        {
            return;
        }

        // A viewer's later votes are dropped for as long as their name stays in
        // alreadyVotedForItem.
        if (alreadyVotedForItem.Contains(authorName) == false)
        {
            alreadyVotedForItem.Add(authorName);
            GameManager.instance.twitchRelicVotes[itemID]++;
        }
    }

    public void VoteForSpawn(int spawnID, string authorName)
    {
        if(chatSpawnsStuff == false || chatIsSpawning == false)
        {
            return;
        }

        if (alreadyVotedForSpawn.Contains(authorName) == false)
        {
            alreadyVotedForSpawn.Add(authorName);
            // spawnID indexes twitchSpawnVotes directly: 0 is enemy, 1 health, 2 energy and 3
            // relic, matching the handlers. The UI refreshes only when a vote is counted.
            GameManager.instance.runSettings.twitchSpawnVotes[spawnID]++;
            GameManager.instance.twitchSpawsStuff.UpdateUI();
        }
    }

    public void JoinEnemies(string authorName)
    {
        if (chatBecomesEnemy == false)
        {
            return;
        }

        // A name that is already queued or already on a living enemy is not added a second time.
        if (userNamesForEnemies.Contains(authorName) == false && userNamesForEnemiesCurrentlyAlive.Contains(authorName) == false)
        {
            userNamesForEnemies.Add(authorName);
        }
    }

    public void SetNewCommandCollection(CommandCollection commands)
    {
        _commands = commands;
    }

    public void Connect(CommandCollection commands)
    {
        _commands = commands;
        // The TcpClient constructor connects synchronously, so this call blocks the frame until
        // the connection succeeds or throws.
        _twitchClient = new TcpClient(host, port);

        _reader = new StreamReader(_twitchClient.GetStream());
        _nextLine = null;
        _writer = new StreamWriter(_twitchClient.GetStream());

        // IRC login order is PASS before NICK and USER, then JOIN. Flush sends all buffered lines
        // at once.
        _writer.WriteLine("PASS " + credentials.Password);
        _writer.WriteLine("NICK " + credentials.Username);
        _writer.WriteLine("USER " + credentials.Username + " 8 * :" + credentials.Username);
        _writer.WriteLine("JOIN #" + credentials.ChannelName);
        _writer.Flush();
    }

    void ReadChat()
    {
        // The line is read in the background, so the frame never waits for data, and lines that the
        // reader has already buffered are handled too. At the end of the stream the read gives null.
        if (_nextLine == null)
            _nextLine = _reader.ReadLineAsync();
        if (_nextLine.IsCompleted && _nextLine.Result != null)
        {
            var msg = _nextLine.Result;
            _nextLine = null;
            Debug.Log(msg);
            // This welcome text marks a successful login and arms the reconnect in Update.
            if (msg.Contains("Your host is tmi.twitch.tv") == true)
            {
                hasConnected = true;
            }
            if(twitchMenu)
            twitchMenu.DisplayErrorMessage(msg);
            if (msg.Contains("PING"))
            {
                _writer.WriteLine("PONG");
                _writer.Flush();
                return;
            }

            if (msg.Contains("PRIVMSG"))
            {
                //Get the user's name
                var splitPoint = msg.IndexOf("!", 1);
                var chatName = msg.Substring(0, splitPoint);
                chatName = chatName.Substring(1);

                JoinEnemies(chatName);

                //get the user's message
                splitPoint = msg.IndexOf(":", 1);
                msg = msg.Substring(splitPoint + 1);

                //if its a command (! prefixed)
                if (msg.StartsWith(TwitchCommands.CmdPrefix))
                {
                    //Get the type of comand ie (!x)
                    var splitIndex = msg.IndexOf(" ");
                    var commandType = splitIndex > -1 ? msg.Substring(0, splitIndex) : msg;

                    //execute the command
                    _commands.ExecuteCommand(commandType, new TwitchCommandData()
                    {
                        Author = chatName,
                        Message = msg
                    });
                }
            }
        }
    }
}
