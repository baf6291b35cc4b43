/*
 * Builds the codex's relic catalogue once and lets held buttons scroll it. SetAllRelics, run from
 * Start, creates one relicPrefab instance per relic ID and places it in the container for its
 * category. It also hands the ID and the shared RelicsContainer to that instance's
 * RelicPauseMenuElement. OnEnable masks the names of locked outfits each time the menu opens.
 * Update scrolls while SetScrollDown or SetScrollUp report a held button.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CodexMenu : MonoBehaviour {
    public GameObject relicPrefab;
    public GameObject genericRelicContainer;
    public GameObject outfitRelicContainer1;
    public GameObject outfitRelicContainer2;
    public GameObject outfitRelicContainer3;
    public GameObject powerGemRelicContainer;
    public GameObject negativeRelicContainer;
    public GameObject positiveModifierRelicContainer;
    public GameObject negativeModifierRelicContainer;
    public TextMeshProUGUI[] outfitTexts;
    public RelicsContainer relicsContainer;
    public ScrollRect scrollRect;
    public bool scrollDown;
    public bool scrollUp;

    // Start is called before the first frame update
    void Start() {
        SetAllRelics();
    }

    private void OnEnable() {
        // outfitTexts[i] pairs with unlockedOutfits[i]. Locked entries are set to "???", and
        // unlocked ones keep whatever text they already have.
        for (int i = 0; i < outfitTexts.Length; i++) {
            if (!GameManager.instance.saveLoad.unlockedOutfits[i]) {
                outfitTexts[i].text = "???";
            }
        }
    }

    public void SetScrollDown(bool holding) {
        scrollDown = holding;
    }
    public void SetScrollUp(bool holding) {
        scrollUp = holding;
    }

    /// <summary>
    /// Scroll speed in normalized units per second; it grows while a button is held and returns to
    /// 0.1 on release.
    /// </summary>
    private float currentScrollSpeed = 0.1f;
    void Update() {
        // The speed rises by 0.1 per second of holding, so after 2 seconds it is about 0.3, moving
        // the view 0.3 of its range per second.
        if (scrollDown || scrollUp) {
            currentScrollSpeed += 0.1f * Time.deltaTime;
        }
        else {
            currentScrollSpeed = 0.1f;
        }

        if (scrollDown) {
            // Normalized y runs from 1 at the top to 0 at the bottom, so scrolling down subtracts;
            // x is forced to 0.
            scrollRect.normalizedPosition = new Vector2(0, scrollRect.normalizedPosition.y - (currentScrollSpeed * Time.deltaTime));
        }   
        else if (scrollUp) {
            scrollRect.normalizedPosition = new Vector2(0, scrollRect.normalizedPosition.y + (currentScrollSpeed * Time.deltaTime));
        }
    }

    /// <summary>
    /// The first matching check decides the category, in this order: outfit lists 0, 1 and 2, power
    /// gems, negative relics, then generic. IDs in either modifier list, and ID 238, skip the
    /// generic branch and are added after the loop. They therefore land at the end of their
    /// containers, in list order rather than ID order.
    /// </summary>
    void SetAllRelics() {
        //for all the relics in array
        List<int> powerGemRelics = new List<int> { 87, 88, 89, 90, 91, 92, 93, 94, 95, 96, 97, 98, 130, 131, 132, 133, 134, 135, 136, 137, 138, 139, 140, 141 };
        List<int> positiveModifierRelics = new List<int> { 248, 249, 250, 251, 252, 253, 254, 255 };
        List<int> negativeModifierRelics = new List<int> { 239, 244, 240, 257, 241, 227, 242, 243, 256, 245, 246, 247 };
        // Blocked IDs get no entry in any container.
        List<int> blockedRelics = new List<int> { 226 }; //spellbook


        for (int i = 0; i < GameManager.instance.relicSprites.Length; i++) {
            if (!blockedRelics.Contains(i)) {
                GameObject relicObject = null;

                if (GameManager.instance.runSettings.outfitSpecificRelics[0].Contains(i)) {
                    relicObject = Instantiate(relicPrefab, outfitRelicContainer1.transform);
                }
                else if (GameManager.instance.runSettings.outfitSpecificRelics[1].Contains(i)) {
                    relicObject = Instantiate(relicPrefab, outfitRelicContainer2.transform);
                }
                else if (GameManager.instance.runSettings.outfitSpecificRelics[2].Contains(i)) {
                    relicObject = Instantiate(relicPrefab, outfitRelicContainer3.transform);
                }
                else if (powerGemRelics.Contains(i)) {
                    relicObject = Instantiate(relicPrefab, powerGemRelicContainer.transform);
                }
                else if (GameManager.instance.allNegativeRelics.Contains(i) && i != 226) {
                    relicObject = Instantiate(relicPrefab, negativeRelicContainer.transform);
                }
                else if (!positiveModifierRelics.Contains(i) && !negativeModifierRelics.Contains(i) && i != 238) {
                    relicObject = Instantiate(relicPrefab, genericRelicContainer.transform);
                }

                // An ID that no branch matched leaves relicObject null and gets nothing here.
                if (relicObject != null) {
                    relicObject.GetComponentInChildren<RelicPauseMenuElement>().relicID = i;
                    relicObject.GetComponentInChildren<RelicPauseMenuElement>().relicsContainer = relicsContainer;
                }
            }
        }

        //add the fake xp relic to the end
        GameObject newObject = Instantiate(relicPrefab, genericRelicContainer.transform);
        newObject.GetComponentInChildren<RelicPauseMenuElement>().relicID = 238;
        newObject.GetComponentInChildren<RelicPauseMenuElement>().relicsContainer = relicsContainer;

        for (int i = 0; i < positiveModifierRelics.Count; i++) {
            GameObject relicObject = Instantiate(relicPrefab, positiveModifierRelicContainer.transform);
            relicObject.GetComponentInChildren<RelicPauseMenuElement>().relicID = positiveModifierRelics[i];
            relicObject.GetComponentInChildren<RelicPauseMenuElement>().relicsContainer = relicsContainer;
        }

        // Negative modifiers appear in the order written in negativeModifierRelics, which is not
        // sorted by ID.
        for (int i = 0; i < negativeModifierRelics.Count; i++) {
            GameObject relicObject = Instantiate(relicPrefab, negativeModifierRelicContainer.transform);
            relicObject.GetComponentInChildren<RelicPauseMenuElement>().relicID = negativeModifierRelics[i];
            relicObject.GetComponentInChildren<RelicPauseMenuElement>().relicsContainer = relicsContainer;
        }
    }
}
