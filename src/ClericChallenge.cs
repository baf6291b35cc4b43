/*
 * Spawns 24 basic clerics at random walkable spots and starts the controls animation.
 */
using UnityEngine;
using TMPro;

public class ClericChallenge : MonoBehaviour
{
	public Animator controlsAnim;

    void Start()
    {
		for (int i = 0; i < 24; i++)
        {
			Instantiate(GameManager.instance.basicCleric, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
		}

		controlsAnim.SetInteger("ActionNum", 1);
	}
}
