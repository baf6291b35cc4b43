/*
 * Holds the chat command prefix and command names as constants. For example, the prefix plus
 * CmdVote1 gives the "!vote1" text that ConfirmSelection shows to viewers.
 */
using UnityEngine;

public static class TwitchCommands
{
    public static readonly string CmdPrefix = "!";

    public static readonly string CmdMessage = "message";

    public static readonly string CmdAddXP = "addxp";

    public static readonly string CmdVote1 = "vote1";
    public static readonly string CmdVote2 = "vote2";
    public static readonly string CmdVote3 = "vote3";

    public static readonly string CmdSpawnEnemy = "spawnenemy";
    public static readonly string CmdSpawnHealth = "spawnhealth";
    public static readonly string CmdSpawnEnergy = "spawnenergy";
    public static readonly string CmdSpawnRelic = "spawnrelic";
}
