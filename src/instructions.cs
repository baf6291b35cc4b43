/*
 * Runs the instructions panel at room start. It freezes player movement, then either goes straight
 * to the room-start effects if this roomTypeId was seen before, or opens the panel and gamepad
 * cursor and leaves them open until OnRoomStartEffects is called. Update turns Submit or Attack
 * presses into a submit on confirmButton. OnRoomStartEffects runs once, marks the room type seen
 * and closes the panel. It also applies start-of-room rewards such as a chance of loot goblins and
 * relic-driven drops or healing, and schedules an ability tutorial check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

public class Instructions : MonoBehaviour
{
	PlayerAttack playerAttack;
	
	public Animator myAnim;
	public int roomTypeId;
	/// <summary>
	/// Set by OnRoomStartEffects so any later call, such as a second confirm, returns at once.
	/// </summary>
	bool started;
	
	PlayerInput playerInput;
	
	public UnityEngine.Events.UnityEvent startEvent;

	[SerializeField] Button confirmButton;

	void Update()
	{
		if (playerInput.actions["Submit"].WasPressedThisFrame() || playerInput.actions["Attack"].WasPressedThisFrame())
		{
			// Routes the keys through the button's submit handler so its wired action runs; once
			// OnRoomStartEffects makes the button non-interactable, it ignores these.
			ExecuteEvents.Execute(confirmButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
		}
	}
    IEnumerator Start()
    {
	    playerInput = GameManager.instance.playerInput;
	    
	    if(GameManager.instance)
	   	{
		   	GameManager.instance.playerAttack.canMove = false;
	   	}
		// canMove is cleared before and again after the first frame ends, and playerAttack is only
		// cached from here on, which OnRoomStartEffects later uses in GM_Traps.
		yield return new WaitForEndOfFrame();
		GameManager.instance.playerAttack.canMove = false;
		
		playerAttack = GameManager.instance.playerAttack;
		playerAttack.canMove = false;
		
		StartCoroutine(StartInstructions());
		
		GameManager.instance.ResetEnemyCounters();
    }
	
	IEnumerator StartInstructions()
	{
		if(GameManager.instance.pauseMenu)
		{
			GameManager.instance.pauseMenu.fastUnpause = true;
		}
		
		
			// Indexed by roomTypeId, which must lie within the array's range.
			if(GameManager.instance.saveLoad.wasGameTypeEncountered[roomTypeId])
			{
				//tutorial
				if(GameManager.instance.saveLoad.tutorialNum != 5 || roomTypeId != 104)
				{
					// The close animation and 0.7 s wait are skipped only when tutorialNum is 5
					// and roomTypeId is 104 together.
					myAnim.SetInteger("ActionNum", 3);
					yield return new WaitForSeconds(0.7f);
				}
				
				OnRoomStartEffects();
			}
			else
			{
				
			 	//open gamepad cursor
				GameManager.instance.pauseMenu.OpenGamepadCursor(true, 1);
				
				//open tutorial
				myAnim.SetInteger("ActionNum", 1);
			}
		
		
	}
	
	public void CheckForAbilityTutorial()
	{
		StartCoroutine(TutorialCheck());
	}
	
	IEnumerator TutorialCheck()
	{
		yield return new WaitForSeconds(3f);
		// Checked three seconds after room start against energy at that moment; e.g. tutorialNum 2
		// with 8 energy opens it, but with 7 it does not.
		if(GameManager.instance.saveLoad.tutorialNum < 3 && GameManager.instance.runSettings.currentEnergy > 7)
		{
			GameManager.instance.skills.OpenAbilityTutorial();
		}
	}

    public void OpenCursor()
    {
    }
	
	public void OnRoomStartEffects()
	{
		if(started) return;
		
		if(GameManager.instance.pauseMenu)
		{
			GameManager.instance.pauseMenu.fastUnpause = false;
		}
		
		confirmButton.interactable = false;
		GameManager.instance.pauseMenu.OpenGamepadCursor(false, 1);
		started = true;
		startEvent.Invoke();
		
		CheckForAbilityTutorial();	

		GameManager.instance.wasHitThisRoom = false;
		
		GameManager.instance.redPaintDamage = false;
		//count this game type as encountered
		GameManager.instance.saveLoad.wasGameTypeEncountered[roomTypeId] = true;
		
		//close
		myAnim.SetInteger("ActionNum", 2);

		//SPAWN LOOT GOBLIN
		if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "GM_Traps" && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "GM_Boss1" && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "GM_Boss2" && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "GM_Boss3" && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "GM_Boss4")
	   	{
			// Chance is 0.1 / (goblins spawned + 1) divided by probToRemove: with none spawned and
			// no relic it is 10%, and after one it is 5%. Relic 160 at value 50 gives probToRemove
			// 1/1.5, raising the first chance to 15%.
			float probToRemove = 1;
			//PROBABILITY REDUCTION
			if(GameManager.instance.runSettings.currentRelics.Contains(160))
			{
				probToRemove /= 1 + (GameManager.instance.GetRelicValue(160) * 0.01f);
			}

			if(Random.Range(0f, probToRemove) < 0.1f / (GameManager.instance.runSettings.treasureGolbinsSpawned + 1))
		   	{
			   	GameManager.instance.runSettings.treasureGolbinsSpawned ++;
			   	StartCoroutine(SpawnLootGoblin());
		   	}
		}
		if(GameManager.instance.runSettings.currentRelics.Contains(230))
		{
			
			string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
			
			// RoundToInt rounds halves to even, so a value of 2.5 gives 2 drops and 3.4 gives 3.
			int amountToSpawn = Mathf.RoundToInt(GameManager.instance.GetRelicValue(230));

			for(int i = 0; i < amountToSpawn; i ++)
			{

				// In GM_Traps drops land within 3 units sideways of the player, from 3 below to 2
				// above; elsewhere they land at a random walkable spot.
				Vector3 position = sceneName == "GM_Traps" ?
					playerAttack.transform.position + new Vector3(Random.Range(-3f, 3f), Random.Range(-3f, 2f), 0)
					: GameManager.instance.GetRandomWalkableSMALL();
				Instantiate(GameManager.instance.energyDrop, position, Quaternion.identity, GameManager.instance.collectableCloset.transform);
			}
			
			GameManager.instance.procketRelics.RelicProcked(230, 2);
		}
		if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "GM_Boss1" ||
			UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "GM_Boss2" ||
			UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "GM_Boss3" ||
			UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "GM_Boss4")
		{
			if(GameManager.instance.runSettings.currentRelics.Contains(237))
			{
				// Only boss scenes apply this, passing the rounded relic 237 value as
				// HealthChange's second argument.
				GameManager.instance.playerHealth.HealthChange(0, Mathf.RoundToInt(GameManager.instance.GetRelicValue(237)), 0);
				GameManager.instance.procketRelics.RelicProcked(237, 2);
			}
		}
		if(GameManager.instance.twitch.hasConnected && GameManager.instance.twitch.chatSpawnsStuff)
		{
			if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "GM_Traps")
			{
				GameManager.instance.twitch.chatIsSpawning = true;
			}
		}

		GameManager.instance.runSettings.numberOfSoulRecyclerProcks = 0;
	}
	
	IEnumerator SpawnLootGoblin()
	{
		// The goblin appears 1 to 4 seconds after room start; relic 119 adds RoundToInt(value)
		// more, each at its own random walkable point.
		float delayToSpawn = Random.Range(1f, 4f);
		
		yield return new WaitForSeconds(delayToSpawn);
		
		Instantiate(GameManager.instance.treasureGoblin, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
		
		if(GameManager.instance.runSettings.currentRelics.Contains(119))
		{
			int amountToSpawn = Mathf.RoundToInt(GameManager.instance.GetRelicValue(119));

			for(int i = 0; i < amountToSpawn; i ++)
			{
				Instantiate(GameManager.instance.treasureGoblin, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
			}
			
			GameManager.instance.procketRelics.RelicProcked(119, 2);
		}
	}
}
