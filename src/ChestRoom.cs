/*
 * Scripts the chest room. RoomStart walks the player in, plays the player and chest animations and
 * hands off to ChestMenuNew. RoomEnd closes the menu, walks the player out and loads the next
 * scene. Timing comes from fixed waits between changes to the animators' ActionNum.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChestRoom : MonoBehaviour
{
	[Header("PLAYER")]
	public Animator playerAnim;
	public Rigidbody2D playerBody2D;
	public SpriteRenderer playerSprite;

	public ChestMenuNew chestMenu;

	public Animator chestAnim;

	public bool somethingIsHappening = true;

	void Start()
	{
		StartCoroutine(RoomStart());
	}

	IEnumerator RoomStart()
	{
		somethingIsHappening = true;


		if (GameManager.instance.runSettings.selectedOutfitNum > -1)
        {
			playerSprite.material = GameManager.instance.playerMaterials[GameManager.instance.runSettings.selectedOutfitNum];
		}

		playerAnim.SetInteger("ActionNum", 1);
		playerBody2D.velocity = new Vector3(5f, 0, 0);
		// The player walks right at 5 units/s, checked once per frame, until x reaches -0.5.
		while (playerAnim.transform.position.x < -0.5f)
		{
			yield return new WaitForEndOfFrame();
		}

		playerBody2D.velocity = Vector3.zero;
		playerAnim.SetInteger("ActionNum", 2);
		yield return new WaitForSeconds(.1f);

		chestAnim.SetInteger("ActionNum", 1);
		yield return new WaitForSeconds(.1f);

		// The gem appears 0.2 s after the player stops, and the menu opens 1.1 s after that.
		chestMenu.GemAppearOutOfChest();
		yield return new WaitForSeconds(.4f);

		playerAnim.SetInteger("ActionNum", 0);
		yield return new WaitForSeconds(.7f);

		chestMenu.OpenChestMenu();
	}

	public void RoomEnd()
	{
		StartCoroutine(RoomEndInum());
	}

	IEnumerator RoomEndInum()
	{
		somethingIsHappening = true;

		chestMenu.CloseChestMenu();

		playerAnim.SetInteger("ActionNum", 1);
		playerBody2D.velocity = new Vector3(5f, 0, 0);
		yield return new WaitForSeconds(1);

		// Room entry 5 equal to 1 loads TreasureRoom, 2 loads MainMenu, and anything else loads
		// LevelSelect.
		if (GameManager.instance.GetCurrentRoomArray()[5] == 1)
		{
			GameManager.instance.LoadLevel("TreasureRoom");
		}
		else if (GameManager.instance.GetCurrentRoomArray()[5] == 2)
		{
			GameManager.instance.LoadLevel("MainMenu");
		}
		else
		{
			GameManager.instance.LoadLevel("LevelSelect");
		}
	}
}
