/*
 * Connects to Steam at startup in Steam builds, choosing the demo or full app id from the build
 * flags. It pumps Steam callbacks every frame and shuts the client down on quit. It also wraps
 * achievement queries, unlocks and resets for other code to call.
 */
using Steamworks.Data;
using UnityEngine;

public class SteamIntegration : MonoBehaviour
{
    private const uint DemoAppId = 0u;
    private const uint FullAppId = 0u;

    void Start()
    {
        if (!GameManager.instance.isSteamBuild)
        {
            return;
        }

        // The connected flag is set before Init is attempted.
        GameManager.instance.isSteamConnected = true;
        try
        {
            if (GameManager.instance.isDemoBuild)
            {
                Steamworks.SteamClient.Init(DemoAppId);
            }
            else
            {
                Steamworks.SteamClient.Init(FullAppId);
            }

        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
        PrintYourName();
    }
    private void PrintYourName()
    {
        Debug.Log(Steamworks.SteamClient.Name);
    }
    void Update()
    {
        // Steam delivers its callbacks only while this is called, so it must run every frame.
        Steamworks.SteamClient.RunCallbacks();
    }
    private void OnApplicationQuit()
    {
        // Disconnect from Steam
        Steamworks.SteamClient.Shutdown();
    }

    /// <summary>
    /// Unlike the two methods below, this one does not catch exceptions, so a Steam failure reaches
    /// the caller.
    /// </summary>
    public bool IsThisAchievementUnlocked(string achievementID)
    {
        var ach = new Steamworks.Data.Achievement(achievementID);

        return ach.State;
    }

    public void UnlockAchievement(string achievementID)
    {
        try
        {
            var ach = new Steamworks.Data.Achievement(achievementID);
            ach.Trigger();
        }
        catch
        {
            Debug.Log("steam not connected UnlockAchievement");
        }
    }

    public void ClearAchievementStatus(string achievementID)
    {
        try
        {
            var ach = new Steamworks.Data.Achievement(achievementID);
            ach.Clear();
        }
        catch
        {
            Debug.Log("steam not connected ClearAchievementStatus");
        }
    }
}
