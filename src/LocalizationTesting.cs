/*
 * Helpers that load a scene by name or fill the save data so that outfits, gems, room types and
 * relics are open.
 */
using UnityEngine;

public class LocalizationTesting : MonoBehaviour
{
   public void LoadScene(string sceneName)
   {
      UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
   }

   public void UnlockEverything()
   {
      // Outfits 0 to 2 get 3000 kills each and outfits 1 and 2 are unlocked; gems 0 to 3 and room
      // types 3 to 7 are set to 1.
      GameManager.instance.saveLoad.outfitKills[0] = 3000;
      GameManager.instance.saveLoad.unlockedOutfits[1] = true;
      GameManager.instance.saveLoad.outfitKills[1] = 3000;
      GameManager.instance.saveLoad.unlockedOutfits[2] = true;
      GameManager.instance.saveLoad.outfitKills[2] = 3000;

      GameManager.instance.saveLoad.unlockedGems[0] = 1;
      GameManager.instance.saveLoad.unlockedGems[1] = 1;
      GameManager.instance.saveLoad.unlockedGems[2] = 1;
      GameManager.instance.saveLoad.unlockedGems[3] = 1;

      GameManager.instance.saveLoad.unlockedRoomTypes[3] = 1;
      GameManager.instance.saveLoad.unlockedRoomTypes[4] = 1;
      GameManager.instance.saveLoad.unlockedRoomTypes[5] = 1;
      GameManager.instance.saveLoad.unlockedRoomTypes[6] = 1;
      GameManager.instance.saveLoad.unlockedRoomTypes[7] = 1;

      // Covers relic IDs 0 to 260, so unlockedRelics needs at least 261 entries.
      for(int i = 0; i < 261; i++)
      {
         GameManager.instance.saveLoad.unlockedRelics[i] = 1;
      }
   }
}
