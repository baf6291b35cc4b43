/*
 * Runs the chest's gem-equip menu by reparenting gem buttons between their containers, the equip
 * slots and a temporary holder. Update slides each button toward its parent, so every reparent
 * animates. Equip state lives in GameManager's runSettings.equipedGems: entries 0 and 1 are active
 * slots, 2 and 3 are upgrade slots tied to 0 and 1, and -1 marks an empty slot. Selecting an
 * unequipped gem opens a detail panel whose equip buttons are enabled from that array, and
 * selecting an equipped gem unequips it. The Animator's ActionNum is set to 0, 1 or 2 by the
 * close, chest-menu and gem-panel paths.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;

public class ChestMenu : MonoBehaviour
{
	public Button[] gemButtons;
	public GameObject[] gemContainers;
	public GameObject[] gemEquipSlots;

	public int selectedGemNum;

	public GameObject temporaryGemParentObj;

	public Animator myAnim;

	bool gemMenuOpened;

	public TextMeshProUGUI gemName;
	public Text activeDescription;

	public Button equipAsActiveButton;
	public Button equipAsUpgrade1Button;
	public Button equipAsUpgrade2Button;

	public Image upgradeGem1Image;
	public Image upgradeGem2Image;

	[Space(10)]
	[Header("Player")]
	public SpriteRenderer playerSprite;
	public GameObject[] outfitPackages;

	PlayerInput playerInput;

	void Start()
    {
		int outfitNum = GameManager.instance.runSettings.selectedOutfitNum;

		playerSprite.material = GameManager.instance.playerMaterials[outfitNum];
		// Outfit 0 has no package; outfit n turns on outfitPackages[n - 1].
		if (outfitNum > 0)
		{
			outfitPackages[outfitNum - 1].SetActive(true);
		}

		
		playerInput = GetComponent<PlayerInput>();

	}

    private void Update()
    {
		// Each frame the first four buttons move 10 * deltaTime of the way toward their parent.
		for (int i = 0; i < 4; i++)
		{
			gemButtons[i].transform.position = Vector3.Lerp(gemButtons[i].transform.position, gemButtons[i].transform.parent.transform.position, 10f * Time.deltaTime);
		}

		// Cancel acts only while the detail panel is open, and sends the held gem back to its
		// container.
		if (playerInput.actions["Cancel"].WasPressedThisFrame() && gemMenuOpened)
		{
			CloseGemMenu();
			gemButtons[selectedGemNum].transform.parent = gemContainers[selectedGemNum].transform;
		}
	}

	public void OpenChestMenu()
	{
		myAnim.SetInteger("ActionNum", 1);

		UpdateLockedGems();
	}

	public void CloseChestMenu()
	{
		myAnim.SetInteger("ActionNum", 0);
	}

    public void GemSelected(int gemNumber)
	{
		selectedGemNum = gemNumber;

		// If already equiped, put it back to slot
		bool equiped = false;

		// Also clears a linked upgrade: with {2, -1, 0, -1}, selecting gem 2 empties slot 0, finds
		// gem 0 in slot 2, empties that too and returns its button, leaving every entry -1. An
		// upgrade gem (index 2 or 3) clears only its own slot.
		for (int i = 0; i < GameManager.instance.runSettings.equipedGems.Length; i++)
        {
			if (GameManager.instance.runSettings.equipedGems[i] == gemNumber)
            {
				GameManager.instance.runSettings.equipedGems[i] = -1;
				equiped = true;
				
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
			OpenGemSelectedMenu();
		}
	}

	void OpenGemSelectedMenu()
    {
		myAnim.SetInteger("ActionNum", 2);

		gemMenuOpened = true;

		SetDescriptions();

		gemButtons[selectedGemNum].transform.SetParent(temporaryGemParentObj.transform);
	}

	void SetDescriptions()
    {
		string[] texts = GameManager.instance.gemDescriptionsAndUpgrades[selectedGemNum].Split('\n');

		gemName.text = texts[0];
		activeDescription.text = texts[1];
		SetActiveToButtonsGemMenu();

		// The upgrade previews show the gems held in active slots 0 and 1.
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
		// Equipping as active is allowed when either active slot is empty.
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

		// Upgrade 1 needs a gem in slot 0 and an empty slot 2; upgrade 2 pairs slots 1 and 3 in
		// the same way.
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
		// Takes the first empty active slot. If neither is empty, the array is unchanged but the
		// button is still parented to slot 0; SetActiveToButtonsGemMenu disables this button in
		// that state.
		int equipSlotNum = 0;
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
		// slotNum indexes both equipedGems and gemEquipSlots directly, and the upgrade slots are
		// entries 2 and 3.
		GameManager.instance.runSettings.equipedGems[slotNum] = selectedGemNum;
		gemButtons[selectedGemNum].transform.SetParent(gemEquipSlots[slotNum].transform);
		CloseGemMenu();
	}

	void CloseGemMenu()
	{
		myAnim.SetInteger("ActionNum", 1);

		// Pooled crystal projectiles are reset whenever the panel closes, whether by equipping or
		// by cancelling.
		Pooler.instance.ResetCrystalProjectiles();

		gemMenuOpened = false;
	}

	void UpdateLockedGems()
    {
		for (int i = 0; i < gemButtons.Length; i++)
        {
			// Buttons hidden here are never shown again by this class.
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
			// Each equipped gem's button goes to the slot with the same index as its array entry.
			if (GameManager.instance.runSettings.equipedGems[i] > -1)
            {
				gemButtons[GameManager.instance.runSettings.equipedGems[i]].transform.SetParent(gemEquipSlots[i].transform);
			}
		}
	}
}
