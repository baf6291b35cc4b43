using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stat ids of the room stats counted by Stairs.
/// </summary>
public enum statTypes
{
    roomsCleared = 11,
    hardRoomsCleared = 18
}

/// <summary>
/// Counts the player's lifetime stats into SaveLoad.allStatsCounter (one entry per stat id, 0 to
/// 79), keeps the per-run counters of a few relics, and at the end of a run finds what the
/// progress has unlocked.
/// </summary>
public class StatCounter : MonoBehaviour
{
    /// <summary>
    /// Stat ids that are counted by name.
    /// </summary>
    public enum posStatEnum
    {
        itemsBought = 61,
        keysTaken = 69
    }

    [Header("Run counters")]
    // Room type of every hard room beaten this run, repeats included.
    public List<int> defeatedHardRooms = new List<int>();
    public int numberOfDifferentBeatenHardRooms;
    // Rooms cleared while holding relic 143; a hit halves it while it is below 20.
    public int loyaltyCardCounter;
    // Set by any damage taken, cleared when a relic hunt starts.
    public bool damageTakenRelicHunt;

    // The negative modifiers in the order ModifiersMenu shows them. They unlock two at a time,
    // each pair for beating a higher difficulty: 0, 20, 50, 90, 140 and 200.
    int[] negativeModifiersOrder = new int[] { 239, 244, 240, 257, 241, 227, 242, 243, 256, 245, 246, 247 };

    public void StatChange(int statID, int amount = 1)
    {
        GameManager.instance.saveLoad.allStatsCounter[statID] += amount;
    }

    public void AddDefeatedHardRooms(int roomType)
    {
        if (!defeatedHardRooms.Contains(roomType))
        {
            numberOfDifferentBeatenHardRooms++;
        }
        defeatedHardRooms.Add(roomType);
    }

    public void LoyaltyCardCheck()
    {
        loyaltyCardCounter++;
    }

    /// <summary>
    /// Adds to GameManager.newStuff whatever the progress has earned but is still locked. Relic ids
    /// are marked unlocked by UnlockNewThings as it shows them.
    /// </summary>
    public void CheckForNewThings()
    {
        SaveLoad saveLoad = GameManager.instance.saveLoad;
        List<int> newStuff = GameManager.instance.newStuff;

        // An unlocked power gem opens the first relic of its block of six (87, 93, 130 and 136);
        // GameManager.SetOutfitLockedRelics then opens the next two of the block.
        for (int gemID = 0; gemID < 4; gemID++)
        {
            int firstGemRelic = GameManager.instance.gemSpecificRelics[gemID * 6];
            if (saveLoad.unlockedGems[gemID] > -1 && saveLoad.unlockedRelics[firstGemRelic] < 1 && !newStuff.Contains(firstGemRelic))
            {
                newStuff.Add(firstGemRelic);
            }
        }

        // Negative modifiers: the difficulty to beat for the next one is the number ModifiersMenu
        // shows on the locked ones.
        int unlockedNegatives = 0;
        for (int i = 0; i < negativeModifiersOrder.Length; i++)
        {
            if (saveLoad.unlockedRelics[negativeModifiersOrder[i]] > 0 || newStuff.Contains(negativeModifiersOrder[i]))
            {
                unlockedNegatives++;
            }
        }

        for (int i = 0; i < negativeModifiersOrder.Length; i++)
        {
            int modifierID = negativeModifiersOrder[i];
            if (saveLoad.unlockedRelics[modifierID] > 0 || newStuff.Contains(modifierID))
            {
                continue;
            }

            if (saveLoad.highestBeatenDifficulty < DifficultyToUnlockNegativeModifier(unlockedNegatives))
            {
                break;
            }

            newStuff.Add(modifierID);
            unlockedNegatives++;
        }
    }

    /// <summary>
    /// Every second unlocked negative modifier raises the difficulty by a step 10 larger than the
    /// last: none or one unlocked gives 0, two give 20, four give 50, six give 90.
    /// </summary>
    int DifficultyToUnlockNegativeModifier(int unlockedNegatives)
    {
        int difficulty = 0;
        int step = 20;
        for (int i = 1; i <= unlockedNegatives; i++)
        {
            if (i % 2 == 0)
            {
                difficulty += step;
                step += 10;
            }
        }
        return difficulty;
    }
}
