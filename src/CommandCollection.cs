/*
 * Maps chat command names to handler objects and runs the matching handler for an incoming
 * command. Dictionary.Add throws on a repeated key, so every TwitchCommands name registered in the
 * constructor must be distinct.
 */
using System.Collections.Generic;
using UnityEngine;

public class CommandCollection
{
    private Dictionary<string, ITwitchCommandHandler> _commands;
    public CommandCollection()
    {
        _commands = new Dictionary<string, ITwitchCommandHandler>();
        _commands.Add(TwitchCommands.CmdMessage, new TwitchDisplayMessageCommand());
        _commands.Add(TwitchCommands.CmdAddXP, new TwitchAddXPCommand());
        _commands.Add(TwitchCommands.CmdVote1, new TwitchVote1Command());
        _commands.Add(TwitchCommands.CmdVote2, new TwitchVote2Command());
        _commands.Add(TwitchCommands.CmdVote3, new TwitchVote3Command());

        _commands.Add(TwitchCommands.CmdSpawnEnemy, new TwitchSpawnEnemyCommand());
        _commands.Add(TwitchCommands.CmdSpawnHealth, new TwitchSpawnHealthCommand());
        _commands.Add(TwitchCommands.CmdSpawnEnergy, new TwitchSpawnEnergyCommand());
        _commands.Add(TwitchCommands.CmdSpawnRelic, new TwitchSpawnRelicCommand());
    }

    public bool HasCommand(string command)
    {
        if (!_commands.ContainsKey(command))
            return false;
        return true;
    }

    public void ExecuteCommand(string command, TwitchCommandData data)
    {
        // Drops the first character (the prefix) and lowercases, so "!ABC" looks up "abc". Keys
        // must therefore be stored lowercase without the prefix, and unknown commands are ignored.
        command = command.Substring(1).ToLower();
        if (HasCommand(command))
        {
            _commands[command].HandleCommmand(data);
        }
    }
}
