/*
 * Shows icons for relics that just triggered, up to fifteen at a time. The relic ID list and the
 * icon list stay index-aligned, so entry i of one matches entry i of the other. RelicProcked
 * either evicts the oldest entry when the strip is full or removes the relic's existing entry,
 * then appends a fresh icon at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProckedRelics : MonoBehaviour
{
    public List<int> currentProckedRelics;
    public List<GameObject> currentRelicObjects;

    public GameObject relicPrefab;

    private void Awake()
    {
        if(GameManager.instance != null)
        {
            GameManager.instance.procketRelics = this;
        }

        // Clears any icons already placed under this object in the scene; Destroy takes effect at
        // the end of the frame.
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Registers again in case GameManager.instance was not yet set during Awake.
    /// </summary>
    void Start()
    {
        if (GameManager.instance != null)
        {
            GameManager.instance.procketRelics = this;
        }
    }

    public void RelicProcked(int relicID, float duration = 2f)
    {
        // With 15 entries and a new ID, dropping index 0 leaves 14, so the add below brings the
        // count back to 15.
        if (currentProckedRelics.Count > 14 && !currentProckedRelics.Contains(relicID))
        {
            currentProckedRelics.RemoveAt(0);
            Destroy(currentRelicObjects[0]);
            currentRelicObjects.RemoveAt(0);
        }

        //Update Relic
        else if (currentProckedRelics.Contains(relicID))
        {
            // A repeat trigger moves the relic to the newest slot and restarts its fade.
            int index = currentProckedRelics.IndexOf(relicID);
            currentProckedRelics.RemoveAt(index);
            Destroy(currentRelicObjects[index]);
            currentRelicObjects.RemoveAt(index);
        }        

        GameObject relic = Instantiate(relicPrefab, transform);
        relic.GetComponentInChildren<Image>().sprite = GameManager.instance.runSettings.isRelicCursed[relicID] ? GameManager.instance.cursedRelicSprites[relicID] : GameManager.instance.relicSprites[relicID];
        ProckedRelicItem pri = relic.GetComponent<ProckedRelicItem>();
        pri.index = currentProckedRelics.Count;
        pri.procketRelics = this;
        pri.timer = duration;
        currentProckedRelics.Add(relicID);
        currentRelicObjects.Add(relic);
    }
}
