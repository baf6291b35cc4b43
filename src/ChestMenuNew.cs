/*
 * Drives the chest reward menu for a run. Start clears the run's XP, opens the gamepad cursor and
 * picks a random gem that is unlocked and not yet equipped; if there is none, it leaves for the
 * next scene. ChestRoom then calls GemAppearOutOfChest and OpenChestMenu, which move the offered
 * gem's button through three temporary holders, and Update slides buttons toward their parents so
 * each move animates. Equip state is runSettings.equipedGems, with slots 0 and 1 active and 2 and
 * 3 as upgrades. The first equip closes the panel, unlocks relics for the active gems and, after
 * one second, loads the next scene chosen by entry 5 of the current room array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.SimpleLocalization;
using TMPro;

public class ChestMenuNew : MonoBehaviour
{
	public bool testTheMenu;

	public Button[] gemButtons;
	public GameObject[] gemContainers;
	public GameObject[] gemEquipSlots;

	public int selectedGemNum;

	public GameObject temporaryGemParentObj;
	public GameObject temporaryGemParentObjMid;
	public GameObject temporaryGemParentObjStart;

	public Animator myAnim;

	bool gemMenuOpened;

	public TextMeshProUGUI gemName;
	public TextMeshProUGUI activeDescription;

	public Button equipAsActiveButton;
	public Button equipAsUpgrade1Button;
	public Button equipAsUpgrade2Button;

	public Image upgradeGem1Image;
	public Image upgradeGem2Image;

	[Space(10)]
	[Header("Player")]
	public SpriteRenderer playerSprite;
	public GameObject[] outfitPackages;

	public AudioSource audio;
	public AudioClip positiveClick;
	public AudioClip negativeClick;

	/// <summary>
	/// Set by MoveGemToPosition, so the gem moves to its final holder only once.
	/// </summary>
	bool gemInPosition;
	/// <summary>
	/// Set by the first equip and never cleared in this class, so each menu instance equips one
	/// gem.
	/// </summary>
	bool gemEquiped;
	void Start()
    {
		int outfitNum = GameManager.instance.runSettings.selectedOutfitNum;

		playerSprite.material = GameManager.instance.playerMaterials[outfitNum];
		if (outfitNum > 0)
		{
			outfitPackages[outfitNum - 1].SetActive(true);
		}

		// Reset xp if we are retrying from teh sidequest or something like that.
		GameManager.instance.runSettings.nextLevelReady = false;
		// XP is zeroed and GainXP(0) is then called, so the level manager runs with the reset
		// values without adding any XP.
		GameManager.instance.runSettings.currentXp = 0f;

		if (GameManager.instance.playerLevelManager)
        {
			GameManager.instance.playerLevelManager.GainXP(0f);
		}

		GameManager.instance.pauseMenu.OpenGamepadCursor(true, 4);

		GameManager.instance.nextTreasureIsGem = false;

		// selectedGemNum is chosen here, before ChestRoom's RoomStart reaches GemAppearOutOfChest,
		// which uses it.
		ChooseRandomGem();
	}

	public void GemAppearOutOfChest()
    {
		gemButtons[selectedGemNum].gameObject.SetActive(true);
		gemButtons[selectedGemNum].transform.SetParent(temporaryGemParentObjStart.transform);
	}

	private void Update()
    {
		for (int i = 0; i < 4; i++)
        {
			// Each frame the first four buttons move 6 * deltaTime of the way toward their parent.
			gemButtons[i].transform.position = Vector3.Lerp(gemButtons[i].transform.position, gemButtons[i].transform.parent.transform.position, 6f * Time.deltaTime);
		}
	}

	public void PlayClickSound(Button button)
    {
		// Picks the clip from the button's interactable state, so disabled buttons still give
		// feedback.
		if (button.interactable)
		{
			audio.PlayOneShot(positiveClick);
		}
		else
        {
			audio.PlayOneShot(negativeClick);
        }
	}

    public void OpenChestMenu()
	{
		myAnim.SetInteger("ActionNum", 1);

		// The gem moves from the start holder to the middle holder as the menu opens.
		gemButtons[selectedGemNum].transform.SetParent(temporaryGemParentObjMid.transform);

		UpdateLockedGems();
	}

	public void ChooseRandomGem()
    {
		Debug.Log("Chest menu, get random gem");

		List<int> equipedGemsList = new List<int>(GameManager.instance.runSettings.equipedGems);
		int gemToOffer = -10;

		List<int> availableGemList = new List<int>();
		
		// Candidates are gems 0 to 3; e.g. with equipedGems {1, -1, -1, -1} and unlockedGems[3] <
		// 0, the pool is {0, 2}.
		for (int i = 0; i < 4; i++)
        {
			if (!equipedGemsList.Contains(i) && GameManager.instance.saveLoad.unlockedGems[i] > -1)
            {
				availableGemList.Add(i);
            }
        }

		if (availableGemList.Count > 0)
        {
			Debug.Log("BABUNGA!");
			int randomOffset = Random.Range(0, availableGemList.Count);

			gemToOffer = availableGemList[randomOffset];

			selectedGemNum = gemToOffer;
		}
        else
        {
			Debug.Log("Chest menu, gem not found error");

			// With nothing to offer, the scene changes at once: room entry 5 equal to 1 goes to
			// TreasureRoom, 2 to MainMenu, anything else to LevelSelect. selectedGemNum keeps its
			// previous value.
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
		Debug.Log("END Chest menu, get random gem");
	}

	public void CloseChestMenu()
	{
		myAnim.SetInteger("ActionNum", 0);
	}

	public void GemSelectedFromAnim()
    {
		// Takes no argument and runs selection for the gem already chosen by ChooseRandomGem.
		GemSelected(selectedGemNum);
	}

    public void GemSelected(int gemNumber)
	{
		selectedGemNum = gemNumber;

		// If already equiped, put it back to slot
		bool equiped = false;

		for (int i = 0; i < GameManager.instance.runSettings.equipedGems.Length; i++)
		{
			if (GameManager.instance.runSettings.equipedGems[i] == gemNumber)
			{
				GameManager.instance.runSettings.equipedGems[i] = -1; 
				equiped = true;

				// When active slot i is emptied, an upgrade in slot i + 2 is cleared too and its
				// button returned.
				if (i < 2 && GameManager.instance.runSettings.equipedGems[i + 2] > -1)
				{
					int gemNum = GameManager.instance.runSettings.equipedGems[i + 2];

					GameManager.instance.runSettings.equipedGems[i + 2] = -1;

					gemButtons[gemNum].transform.SetParent(gemContainers[gemNum].transform);
				}

				break;
			}
		}

		if (equiped)
		{
			gemButtons[selectedGemNum].transform.SetParent(gemContainers[selectedGemNum].transform);
		}
		else
		{
			Debug.Log("BABUNGA 2");
			OpenGemSelectedMenu();
		}
	}

	void OpenGemSelectedMenu()
	{
		myAnim.SetInteger("ActionNum", 2);
		Debug.Log("BABUNGA 3");
		gemMenuOpened = true;

		SetDescriptions();
	}

	public void MoveGemToPosition()
    {
		if (!gemInPosition)
		{
			// The third and final holder, where the gem sits while the detail panel is shown.
			gemButtons[selectedGemNum].transform.SetParent(temporaryGemParentObj.transform);

			gemInPosition = true;
		}
	}

	void SetDescriptions()
	{
		string[] texts = GameManager.instance.gemDescriptionsAndUpgrades[selectedGemNum].Split('\n');

		// The name and description lines are localization keys and are looked up before display.
		gemName.text = LocalizationManager.Localize(texts[0]);
		activeDescription.text = LocalizationManager.Localize(texts[1]);
		

		SetActiveToButtonsGemMenu();

		if (GameManager.instance.runSettings.equipedGems[0] > -1)
		{
			upgradeGem1Image.enabled = true;
			upgradeGem1Image.sprite = GameManager.instance.gemSprites[GameManager.instance.runSettings.equipedGems[0]];
		}
		else
		{
			upgradeGem1Image.enabled = false;
		}

		if (GameManager.instance.runSettings.equipedGems[1] > -1)
		{
			upgradeGem2Image.enabled = true;
			upgradeGem2Image.sprite = GameManager.instance.gemSprites[GameManager.instance.runSettings.equipedGems[1]];
		}
		else
		{
			upgradeGem2Image.enabled = false;
		}

		SetActiveToButtonsGemMenu();
	}

	void SetActiveToButtonsGemMenu()
	{
		bool activeGemSlotEmpty = false;
		for (int i = 0; i < 2; i++)
		{
			if (GameManager.instance.runSettings.equipedGems[i] < 0)
			{
				activeGemSlotEmpty = true;
				break;
			}
		}

		if (activeGemSlotEmpty)
		{
			equipAsActiveButton.interactable = true;
		}
		else
		{
			equipAsActiveButton.interactable = false;
		}

		// Upgrade 1 needs a gem in slot 0 and an empty slot 2; upgrade 2 needs a gem in slot 1 and
		// an empty slot 3.
		if (GameManager.instance.runSettings.equipedGems[0] > -1 && GameManager.instance.runSettings.equipedGems[2] < 0)
		{
			equipAsUpgrade1Button.interactable = true;
		}
		else
		{
			equipAsUpgrade1Button.interactable = false;
		}

		if (GameManager.instance.runSettings.equipedGems[1] > -1 && GameManager.instance.runSettings.equipedGems[3] < 0)
		{
			equipAsUpgrade2Button.interactable = true;
		}
		else
		{
			equipAsUpgrade2Button.interactable = false;
		}
	}

	public void EquipAsActive()
	{
		// Repeat clicks, including those during the one-second close delay, are ignored.
		if (gemEquiped)
        {
			return;
        }

		gemEquiped = true;

		int equipSlotNum = 0;
		// The first empty active slot wins; if none is empty, the button is still placed in slot 0
		// and the array is left unchanged.
		for (int i = 0; i < 2; i++)
		{
			if (GameManager.instance.runSettings.equipedGems[i] < 0)
			{
				equipSlotNum = i;
				GameManager.instance.runSettings.equipedGems[i] = selectedGemNum;
				break;
			}
		}

		gemButtons[selectedGemNum].transform.SetParent(gemEquipSlots[equipSlotNum].transform);
		CloseGemMenu();
	}

	public void EquipAsUpgrade(int slotNum)
	{
		Debug.Log("Chest menu, EquipAsUpgrade");

		if (gemEquiped)
        {
			return;
        }

		gemEquiped = true;
		// slotNum indexes both arrays directly, and the upgrade slots are entries 2 and 3.
		GameManager.instance.runSettings.equipedGems[slotNum] = selectedGemNum;
		gemButtons[selectedGemNum].transform.SetParent(gemEquipSlots[slotNum].transform);
		CloseGemMenu();

		Debug.Log("END Chest menu, EquipAsUpgrade");
	}

	void CloseGemMenu()
	{
		myAnim.SetInteger("ActionNum", 1);
		gemMenuOpened = false;
		// The run flag is cleared before the delayed scene change starts.
		GameManager.instance.runSettings.gemEquipAvailable = false;

		StartCoroutine(LoadNextDelay());
	}

	IEnumerator LoadNextDelay()
	{
		for (int i = 0; i < 2; i++)
		{
			// Runs for active slots 0 and 1 only; an empty slot passes -1.
			GameManager.instance.UnlockGemSpecificRelics(GameManager.instance.runSettings.equipedGems[i]);
		}

		yield return new WaitForSeconds(1f);

		// Music and snapshot change only when dungeon progression is exactly 1.
		if (GameManager.instance.GetDungeonProgression() == 1f)
		{
			GameManager.instance.musicManager.ChangeClip("GameMusic", 3f);
			GameManager.instance.musicManager.ChangeSnapShot(1, 1f);
		}

		// Uses the same room-entry rule as the fallback in ChooseRandomGem.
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

    private void UpdateLockedGems()
    {
		for (int i = 0; i < gemButtons.Length; i++)
		{
			if (GameManager.instance.saveLoad.unlockedGems[i] < 0)
			{
				gemButtons[i].gameObject.SetActive(false);
			}
		}
	}

	public void SetPreviousGemEquips()
    {
		for (int i = 0; i < GameManager.instance.runSettings.equipedGems.Length; i++)
        {
			if (GameManager.instance.runSettings.equipedGems[i] > -1)
            {
				// The button is activated first, because apart from this method the class shows
				// only the offered gem, in GemAppearOutOfChest.
				gemButtons[GameManager.instance.runSettings.equipedGems[i]].gameObject.SetActive(true);
				gemButtons[GameManager.instance.runSettings.equipedGems[i]].transform.SetParent(gemEquipSlots[i].transform);
			}
		}
	}
}
