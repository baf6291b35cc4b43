/*
 * Lays out unlocked relics in pages of four for the upgrades menu and returns the pages.
 * SetUpgrades fixes the call order. SetNumberOfContainers counts the unlocked relics and, as a
 * side effect, sets addInfo when any relic is locked. SetUpgradePositions then reads that flag to
 * put the unlock-more info box in the next free slot.
 */
using UnityEngine;

public class RelicUpgradesSorter : MonoBehaviour {

    public GameObject[] relics;
    public GameObject upgradesContainer;
    public GameObject[] containers;
    public GameObject contentObject;
    public int numberOfContainers;

    public GameObject unlockMoreInfoBox;
    int addInfo;

    public GameObject[] SetUpgrades() {
        SetNumberOfContainers();
        SetUpgradePositions();
        return containers;
    }

    void SetUpgradePositions() {
        int relicNumber = 0;

        for (int i = 0; i < relics.Length; i++) {
            //if relic is unlocked, set the position:
            if (GameManager.instance.saveLoad.unlockedRelics[i] > 0) {
                relics[i].transform.SetParent(containers[relicNumber / 4].transform);
                // Slots 0 to 3 sit at y 375, 155, -65 and -285; e.g. the sixth unlocked relic
                // (relicNumber 5) goes to container 1, slot 1, at y 155.
                float posY = 375 + (-220f * (relicNumber % 4));
                relics[i].GetComponent<RectTransform>().anchoredPosition = new Vector3(0, posY, 0);
                relicNumber++;
            } else {
                if (relics[i] != null) {
                    // Locked relics are hidden rather than placed, so they use no slot.
                    relics[i].SetActive(false);
                }
            }
        }

        if (addInfo == 1) {
            //add information box
            unlockMoreInfoBox.transform.SetParent(containers[relicNumber / 4].transform);
            float posY = 375 + (-220f * (relicNumber % 4));
            unlockMoreInfoBox.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, posY, 0);
        } else {
            unlockMoreInfoBox.SetActive(false);
        }

    }

    void SetNumberOfContainers() {
        // Rounds up: 9 unlocked relics plus the info box give 10, so 3 containers.
        int numOfContainers = (GetNumOfUnlockedRelics() / 4);
        if (GetNumOfUnlockedRelics() % 4 > 0) {
            numOfContainers++;
        }

        numberOfContainers = numOfContainers;
        containers = new GameObject[numOfContainers];

        for (int i = 0; i < numOfContainers; i++) {
            containers[i] = Instantiate(upgradesContainer, upgradesContainer.transform.position, Quaternion.identity, contentObject.transform);
        }

    }

    int GetNumOfUnlockedRelics() {
        int numOfUnlocked = 0;
        // Reset on every count so the flag reflects only the current unlock state.
        addInfo = 0;

        for (int i = 0; i < GameManager.instance.saveLoad.unlockedRelics.Length; i++) {
            if (GameManager.instance.saveLoad.unlockedRelics[i] > 0) {
                numOfUnlocked++;
            } else {
                addInfo = 1;
            }
        }

        return numOfUnlocked + addInfo;
    }
}
