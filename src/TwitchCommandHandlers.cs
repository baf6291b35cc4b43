/*
 * Command handlers that the chat command table calls with the sender and the full message text.
 * One logs the message and one adds XP through the RPGPlayer singleton. The rest forward the
 * sender to the Twitch component on GameManager as an item vote, a spawn vote or an enemy-name
 * entry. The index each handler passes decides which vote counter moves.
 */
using UnityEngine;

public class TwitchDisplayMessageCommand : ITwitchCommandHandler
{
    public void HandleCommmand(TwitchCommandData data)
    {
        Debug.Log($"<color=cyan>Raw Message:{data.Message}</color>");
        // Skips as many characters as the prefix plus command name, then leading spaces. For
        // example, with a four-character "!abc", "!abc  hi" becomes "hi". Only the length is used,
        // so letter case in the typed command does not matter.
        string msg = data.Message.Substring((TwitchCommands.CmdPrefix + TwitchCommands.CmdMessage).Length).TrimStart(' ');
        Debug.Log($"<color=cyan>{data.Author} says {msg}</color>");
    }
}

public class TwitchAddXPCommand : ITwitchCommandHandler
{
    public void HandleCommmand(TwitchCommandData data)
    {
        Debug.Log($"<color=cyan>{data.Author} Adds 10 Expierence Points to player.</color>");
        // Adds a fixed 10 XP per command, with no per-viewer limit.
        RPGPlayer.Instance.AddXP(10);
    }
}

public class TwitchVote1Command : ITwitchCommandHandler
{
    public void HandleCommmand(TwitchCommandData data)
    {
        Debug.Log($"<color=cyan>{data.Author} voted for 1.</color>");
        // Vote handlers pass zero-based indices: Vote1 passes 0, Vote2 passes 1 and Vote3 passes
        // 2.
        GameManager.instance.twitch.VoteForItem(0, data.Author);
    }
}
public class TwitchVote2Command : ITwitchCommandHandler
{
    public void HandleCommmand(TwitchCommandData data)
    {
        Debug.Log($"<color=cyan>{data.Author} voted for 2.</color>");
        GameManager.instance.twitch.VoteForItem(1, data.Author);
    }
}
public class TwitchVote3Command : ITwitchCommandHandler
{
    public void HandleCommmand(TwitchCommandData data)
    {
        Debug.Log($"<color=cyan>{data.Author} voted for 3.</color>");
        GameManager.instance.twitch.VoteForItem(2, data.Author);
    }
}


public class TwitchSpawnEnemyCommand : ITwitchCommandHandler
{
    public void HandleCommmand(TwitchCommandData data)
    {
        Debug.Log($"<color=cyan>{data.Author} contributed to</color> Spawn Random Enemy.");
        // Spawn indices are 0 for enemy, 1 for health, 2 for energy and 3 for relic.
        GameManager.instance.twitch.VoteForSpawn(0, data.Author);
    }
}
public class TwitchSpawnHealthCommand : ITwitchCommandHandler
{
    public void HandleCommmand(TwitchCommandData data)
    {
        Debug.Log($"<color=cyan>{data.Author} contributed to</color> Spawn Health.");
        GameManager.instance.twitch.VoteForSpawn(1, data.Author);
    }
}
public class TwitchSpawnEnergyCommand : ITwitchCommandHandler
{
    public void HandleCommmand(TwitchCommandData data)
    {
        Debug.Log($"<color=cyan>{data.Author} contributed to</color> Spawn Energy.");
        GameManager.instance.twitch.VoteForSpawn(2, data.Author);
    }
}
public class TwitchSpawnRelicCommand : ITwitchCommandHandler
{
    public void HandleCommmand(TwitchCommandData data)
    {
        Debug.Log($"<color=cyan>{data.Author} contributed to</color> Spawn Relic.");
        GameManager.instance.twitch.VoteForSpawn(3, data.Author);
    }
}

public class TwitchJoinEnemiesCommand : ITwitchCommandHandler
{
    public void HandleCommmand(TwitchCommandData data)
    {
        Debug.Log($"<color=cyan>{data.Author} joined the</color> Enemies.");
        GameManager.instance.twitch.JoinEnemies(data.Author);
    }
}
