/*
 * When the player's ground collider enters, starts loading LockerScene, changes the music
 * snapshot, clears the run's coins, unlocks the tutorial achievement on Steam builds and moves
 * tutorialNum from 1 to 2.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class NextLevelTrigger : MonoBehaviour
{
    public bool isPressed;
    
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("PlayerGround"))
        {
            if (isPressed == false)
            {
                GameManager.instance.LoadLevel("LockerScene");
                GameManager.instance.musicManager.ChangeSnapShot(2, 1.5f);
                GameManager.instance.runSettings.coins = 0;
                if (GameManager.instance.isSteamBuild)
                {
                    GameManager.instance.steamIntegration.UnlockAchievement("ACH_FinishTutorial");
                }

                // After this, isPressed makes every later entry do nothing.
                isPressed = true;
                if (GameManager.instance.saveLoad.tutorialNum == 1)
                {
                    GameManager.instance.saveLoad.tutorialNum = 2;
                }
            }
        }
    }
}
