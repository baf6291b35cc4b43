/*
 * Builds and drives the pause-menu relic view. RelicsContainer spawns one prefab for each relic
 * the run holds and passes it the relic ID. Each RelicPauseMenuElement then shows the relic's
 * sprite and, on hover, asks the container to fill the shared info panel. GemSelected and
 * OtherButtonsSelected reuse the same panel for equipped gems and menu buttons. A value below 1 in
 * saveLoad.unlockedRelics counts as locked throughout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.SimpleLocalization;

public class RelicPauseMenuElement : MonoBehaviour {

    public int relicID;
    public Image relicImage;
    public RelicsContainer relicsContainer;

    // Start is called before the first frame update
    void Start() {
        relicImage.sprite = GameManager.instance.GetRelicSprite(relicID);
        // Locked relics are drawn as black silhouettes; unlocked ones sit at 0.94 grey and
        // brighten to full white while hovered.
        if (GameManager.instance.saveLoad.unlockedRelics[relicID] < 1) {
            relicImage.color = Color.black;
        } else {
            relicImage.color = new Color(.94f, .94f, .94f);
        }
        

        // Falls back to the first RelicsContainer in the scene when none was assigned.
        if (relicsContainer == null) {
            relicsContainer = FindObjectOfType<RelicsContainer>();
        }
    }

    public void Hovering() {
        if (GameManager.instance.saveLoad.unlockedRelics[relicID] < 1) {
            relicImage.color = Color.black;
        } else {
            relicImage.color = Color.white;
        }
        // The container fills its info panel with this relic's texts and sprite.
        relicsContainer.OpenRelicInfo(relicID);
    }

    public void OffHovering() {
        if (GameManager.instance.saveLoad.unlockedRelics[relicID] < 1) {
            relicImage.color = Color.black;
        } else {
            relicImage.color = new Color(.94f, .94f, .94f);
        }
        // Whether the panel actually closes depends on the container's closeInfoOffHover flag.
        relicsContainer.OffRelicInfoHover();
    }
}
public class RelicsContainer : MonoBehaviour {

    public GameObject relicPrefab;
    public GameObject relicContainer;

    public GameObject relicInfoBox;
    public Image infoBox;

    public GameObject instructionsBox;

    public GridLayoutGroup horizontalLayout;

    [Space(10)]
    [Header("Relic Info")]

    public Image relicImage;
    public TextMeshProUGUI relicName;
    public TextMeshProUGUI relicDescription;
    public TextMeshProUGUI relicFlavour;
    public Sprite transparentSprite;

    [Space(10)]
    [Header("Pause Menu Stuff")]

    public bool unlockNewThings;
    public bool closeInfoOffHover;

    /// <summary>
    /// Rebuilds the list each time the object is enabled, unless unlockNewThings is set.
    /// </summary>
    private void OnEnable() {
        if (!unlockNewThings) {
            SetRelics();
        }
    }

    public void SetRelics() {
        // A disabled layout means an earlier SetRelics already ran, so the old entries are cleared
        // and the layout is turned back on to arrange the new ones.
        if (!horizontalLayout.enabled) {
            horizontalLayout.enabled = true;
            DeleteRelicsFromContainer();
        }

        List<GameObject> spawnedRelics = new List<GameObject>();

        for (int i = 0; i < GameManager.instance.runSettings.currentRelics.Count; i++) {
            GameObject relicspawned = Instantiate(relicPrefab, relicContainer.transform);
            // The element sits on a child of the prefab, so it is found with
            // GetComponentInChildren.
            relicspawned.GetComponentInChildren<RelicPauseMenuElement>().relicID = GameManager.instance.runSettings.currentRelics[i];
            spawnedRelics.Add(relicspawned);
        }

        StartCoroutine(DissableLayout());
    }

    void DeleteRelicsFromContainer() {
        // Only active objects carrying a Button are found; Destroy removes them at the end of the
        // frame.
        Button[] buttonsInContainer = relicContainer.GetComponentsInChildren<Button>();
        foreach (Button butt in buttonsInContainer) {
            Destroy(butt.gameObject);
        }
    }

    /// <summary>
    /// Turns the grid layout off after 0.1 s of real time, so the placed entries keep their
    /// positions; the realtime wait still runs when Time.timeScale is 0.
    /// </summary>
    IEnumerator DissableLayout() {
        yield return new WaitForSecondsRealtime(0.1f);
        horizontalLayout.enabled = false;
    }

    public void OpenRelicInfo(int relicID) {
        Debug.Log("RELIC OPEN  " + relicID);
        relicInfoBox.SetActive(true);
        infoBox.enabled = true;


        if (instructionsBox) {
            instructionsBox.SetActive(false);
        }

        string[] textSplit;

        // Entries used: 0 is the name, 1 the description and 3 the flavour.
        textSplit = GameManager.instance.GetRelicTexts(relicID);

        // Locked relics show a localized locked title and dash placeholders, but the sprite below
        // is set either way.
        if (GameManager.instance.saveLoad.unlockedRelics[relicID] < 1) {
            relicName.text = LocalizationManager.Localize("Additional.LockedPositiveModifierDescription");
            relicDescription.text = "- -";
            relicFlavour.text = "- -";
        } else {
            relicName.text = textSplit[0];
            relicDescription.text = textSplit[1];
            relicFlavour.text = textSplit[3];
        }



        relicImage.sprite = GameManager.instance.GetRelicSprite(relicID);
    }

    public void OffRelicInfoHover() {
        if (closeInfoOffHover) {
            relicInfoBox.SetActive(false);
        }
    }

    public void GemSelected(int slotId) {
        relicInfoBox.SetActive(true);
        infoBox.enabled = true;
        instructionsBox.SetActive(false);

        string[] gemInfoSplit = GameManager.instance.gemDescriptionsAndUpgrades[GameManager.instance.runSettings.equipedGems[slotId]].Split('\n');
        relicName.text = LocalizationManager.Localize(gemInfoSplit[0]);

        //zero level, has no description only a flavour

        if (slotId < 2) {
            relicDescription.text = LocalizationManager.Localize(gemInfoSplit[1]);
        } else {
            relicDescription.text = LocalizationManager.Localize(gemInfoSplit[2]);
        }

        relicFlavour.text = "";
        relicImage.sprite = GameManager.instance.gemSprites[GameManager.instance.runSettings.equipedGems[slotId]];
    }

    public void OtherButtonsSelected(int buttonID) {
        // These buttons have no icon, so the image is blanked with a transparent sprite.
        relicImage.sprite = transparentSprite;

        infoBox.enabled = true;
        instructionsBox.SetActive(false);

        // IDs other than 0, 3, 4 and 5 leave the texts as they were.
        switch (buttonID) {
            case 0:
                relicName.text = LocalizationManager.Localize("Menu.Settings");
                relicDescription.text = LocalizationManager.Localize("Menu.SettingsDescription");
                relicFlavour.text = LocalizationManager.Localize("Menu.SettingsFlavour");
                break;

            case 3:
                relicName.text = LocalizationManager.Localize("Menu.AbandonRun");
                relicDescription.text = LocalizationManager.Localize("Menu.AbandonDescription");
                relicFlavour.text = LocalizationManager.Localize("Menu.AbandonFlavour");
                break;

            case 4:
                relicName.text = LocalizationManager.Localize("Menu.HowToPlay");
                relicDescription.text = "";
                relicFlavour.text = "";
                // How to Play hides the text box and shows the instructions box instead.
                infoBox.enabled = false;
                instructionsBox.SetActive(true);
                break;

            case 5:
                relicName.text = LocalizationManager.Localize("Menu.SaveAndQuit");
                relicDescription.text = LocalizationManager.Localize("Menu.SaveAndQuitDescription");
                break;
        }
    }
}
