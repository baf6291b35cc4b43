/*
 * Debug keys 1, 2 and 3 query, unlock and clear one Steam achievement by id. Each action logs its
 * result.
 */
using Steamworks.Data;
using UnityEngine;

public class TestAchievements : MonoBehaviour
{
    public string achievementID = "ACH_FirstGame";
    void Update()
    {
        // The else-if chain means only one action runs per frame, even if several keys are pressed
        // together.
        if(Input.GetKeyDown(KeyCode.Alpha1))
        {
            IsThisAchievementUnlocked();
        }
        else if(Input.GetKeyDown(KeyCode.Alpha2))
        {
            UnlockAchievement();
        }
        else if(Input.GetKeyDown(KeyCode.Alpha3))
        {
            ClearAchievementStatus();
        }
    }

    public void IsThisAchievementUnlocked()
    {
        var ach = new Steamworks.Data.Achievement(achievementID);

        Debug.Log("Achievement " + achievementID +" status: "+ach.State);
    }

    public void UnlockAchievement()
    {
        var ach = new Steamworks.Data.Achievement(achievementID);

        // Trigger is called with no exception handling, so without a Steam connection the
        // exception propagates and the log line below is skipped.
        ach.Trigger();
        Debug.Log("Achievement " + achievementID + " unlocked");
    }

    public void ClearAchievementStatus()
    {
        var ach = new Steamworks.Data.Achievement(achievementID);

        ach.Clear();
        Debug.Log("Achievement " + achievementID + " cleared");
    }
}
