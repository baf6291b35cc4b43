/*
 * Loads the TestChallenge scene through GameManager when called.
 */
using UnityEngine;

public class ClericChallengeButton : MonoBehaviour
{
    public void LoadTestLevel()
    {
		GameManager.instance.LoadLevel("TestChallenge");
    }
}
