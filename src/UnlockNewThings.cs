/*
 * Shows everything unlocked since the last results screen, one line at a time, then waits for a
 * confirm to return to a menu. Start sorts GameManager.newStuff by id range into non-relic
 * unlocks, modifier relics and normal relics. The coroutine reveals these groups in that order
 * with sounds and delays, marking each shown relic as unlocked in the save data. Only when the
 * coroutine ends does the continue button appear, which Update requires before confirming.
 * Confirming clears the new-stuff list and loads a menu scene.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using TMPro;
using Assets.SimpleLocalization;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UnlockNewThings : MonoBehaviour
{
    public TextMeshProUGUI newThingTextObject;
    public GameObject relicPrefab;
    public GameObject relicsContainer;
    public GameObject relicsContainer2;
    public GameObject allItemContainer;
    public GameObject continueButton;

    public Sprite[] outfitSprites;
    public string[] outfitNames;

    public Sprite[] roomTypeSprites;
    public string[] roomTypeNames;

    List<int> newThingsNoRelics;
    List<int> newRelics;
    List<int> newModifiers;

    [Header("Audio")]
    public AudioSource audioSource;
    public AudioClip clickSound;
    public AudioClip unlockSound;

    private PlayerInput playerInput;

    void Start()
    {
        newThingsNoRelics = new List<int>();
        newRelics = new List<int>();
        newModifiers = new List<int>();
        // A copy of the modifier relic ids, used only for membership tests.
        List<int> allModifiers = new List<int>(GameManager.instance.modifierRelics);

        for (int i = 0; i < GameManager.instance.newStuff.Count; i++)
        {
            //Outfits or upgrades
            if(GameManager.instance.newStuff[i] > 999)
            {
                // Ids of 1000 and above encode their kind in their size, which UnlockThings
                // decodes.
                newThingsNoRelics.Add(GameManager.instance.newStuff[i]);
            }
            else
            {
                // Ids up to 999 are relics. Those listed in modifierRelics join the modifier
                // group, and all others are normal relics.
                if(allModifiers.Contains(GameManager.instance.newStuff[i]) == false)
                {
                    newRelics.Add(GameManager.instance.newStuff[i]);
                }
                else
                {
                    newModifiers.Add(GameManager.instance.newStuff[i]);
                }
            }
        }

        StartCoroutine(UnlockThings());
        // This is set after the coroutine starts. Update reads it, and Start finishes before the
        // first Update.
        playerInput = GameManager.instance.playerInput;

        GameManager.instance.pauseMenu.OpenGamepadCursor(true, 7);
    }

    IEnumerator UnlockThings()
    {
        yield return new WaitForSeconds(1f);
        for (int i = 0; i < newThingsNoRelics.Count; i++)
        {
            var textBox = Instantiate(newThingTextObject, allItemContainer.transform);
            string[] description;
            int thingId = newThingsNoRelics[i];
            // The kind is chosen by size, largest first: above 99999 is an outfit, above 9999 a
            // power gem, above 999 a room type, and the remainder is the index. For example,
            // 100003 shows outfitNames[3], 10002 shows gem 2, and 1005 shows roomTypeNames[5].
            if (thingId > 99999)
            {
                thingId = thingId % 100000;
                textBox.text = "- " + LocalizationManager.Localize("Additional.NewStuffNewOutfit") + ": <color=#68D648>" + LocalizationManager.Localize(outfitNames[thingId])+ "</color>";
            }
            else if (thingId > 9999)
            {
                thingId = thingId % 10000;
                // The gem's entry is split into lines, and its first line is the localization key
                // shown as the name.
                description = GameManager.instance.gemDescriptionsAndUpgrades[thingId].Split('\n', System.StringSplitOptions.None);
                textBox.text = "- " + LocalizationManager.Localize("Additional.NewStuffNewPowerGem") + ": <color=#68D648>" + LocalizationManager.Localize(description[0])+ "</color>";
            }
            else if (thingId > 999)
            {
                thingId = thingId % 1000;
                textBox.text = "- " + LocalizationManager.Localize("Additional.NewStuffNewRoomType") + ": <color=#68D648>" + LocalizationManager.Localize(roomTypeNames[thingId])+ "</color>";
            }
            NewUnlockSound();
            yield return new WaitForSeconds(0.8f);
        }

        // Any of gems 0 to 2 (ids 10000 to 10002) adds one extra max-level line, shown once
        // however many of them are new.
        if (newThingsNoRelics.Contains(10000) || newThingsNoRelics.Contains(10001) || newThingsNoRelics.Contains(10002))
        {
            var textBox = Instantiate(newThingTextObject, allItemContainer.transform);
            textBox.text = "- " + LocalizationManager.Localize("Additional.MaxLevelIncreased");
            NewUnlockSound();
            yield return new WaitForSeconds(0.8f);
        }

        if (newModifiers.Count > 0)
        {
            var textBox = Instantiate(newThingTextObject, allItemContainer.transform);
            textBox.text = "- " + LocalizationManager.Localize("Additional.NewStuffNewModifier") + ":";
            // The grid's parent panel is shown and moved to the end of its siblings, so it comes
            // after the text lines added so far.
            relicsContainer2.transform.parent.gameObject.SetActive(true);
            relicsContainer2.transform.parent.transform.SetAsLastSibling();
            relicsContainer2.GetComponent<GridLayoutGroup>().enabled = true;
            NewUnlockSound();
            yield return new WaitForSeconds(0.4f);
        }
        for (int i = 0; i < newModifiers.Count; i++)
        {
            int relicId = newModifiers[i];
            GameObject newRelic = Instantiate(relicPrefab, relicsContainer2.transform);
            newRelic.GetComponentInChildren<RelicPauseMenuElement>().relicID = relicId;
            // Marks the relic unlocked in save data as it is shown. relicId must be a valid index into
            // unlockedRelics.
            GameManager.instance.saveLoad.unlockedRelics[relicId] = 1;
            relicsContainer2.GetComponent<GridLayoutGroup>().enabled = true;
            audioSource.PlayOneShot(clickSound);
            yield return new WaitForSeconds(0.2f);
        }

        if(newRelics.Count > 0)
        {
            var textBox = Instantiate(newThingTextObject, allItemContainer.transform);
            textBox.text = "- " + LocalizationManager.Localize("Additional.NewStuffNewRelic") + ":";
            relicsContainer.transform.parent.gameObject.SetActive(true);
            relicsContainer.transform.parent.transform.SetAsLastSibling();
            relicsContainer.GetComponent<GridLayoutGroup>().enabled = true;
            NewUnlockSound();
            yield return new WaitForSeconds(0.4f);
        }
        for (int i = 0; i < newRelics.Count; i++)
        {
            int relicId = newRelics[i];
            GameObject newRelic = Instantiate(relicPrefab, relicsContainer.transform);
            newRelic.GetComponentInChildren<RelicPauseMenuElement>().relicID = relicId;
            // Normal relics are saved as unlocked the same way, into the first grid.
            GameManager.instance.saveLoad.unlockedRelics[relicId] = 1;
            relicsContainer.GetComponent<GridLayoutGroup>().enabled = true;
            audioSource.PlayOneShot(clickSound);
            yield return new WaitForSeconds(0.2f);
        }
        // The button appears only after the last reveal, and Update treats its active state as
        // permission to continue.
        continueButton.SetActive(true);
    }

    private void Update()
    {
        // Any of Submit, Attack or a left mouse click counts, but input is ignored until
        // continueButton is active.
        if(playerInput.actions["Submit"].WasPressedThisFrame() || playerInput.actions["Attack"].WasPressedThisFrame() || Mouse.current.leftButton.wasPressedThisFrame)
        {
            if (continueButton.activeSelf)
            {
                audioSource.PlayOneShot(clickSound);
                ShowingComplete();
            }
        }
    }

    public void NewUnlockSound()
    {
        audioSource.PlayOneShot(unlockSound);
    }

    void ShowingComplete()
    {

        // Clearing newStuff before loading stops the same unlocks from showing again next time.
        GameManager.instance.newStuff.Clear();

        // With quickRestart, the game returns to LockerScene with snapshot 2; otherwise it goes to
        // WelcomeScreen with snapshot 1. Both paths switch to MenuMusic.
        if (GameManager.instance.quickRestart == true)
        {
            GameManager.instance.LoadLevel("LockerScene");
            GameManager.instance.musicManager.ChangeClip("MenuMusic", 1);
            GameManager.instance.musicManager.ChangeSnapShot(2, 1.5f);
        }
        else
        {
            GameManager.instance.musicManager.ChangeSnapShot(1, 1);
            GameManager.instance.musicManager.ChangeClip("MenuMusic", 1);
            GameManager.instance.LoadLevel("WelcomeScreen");
        }
    }
}
