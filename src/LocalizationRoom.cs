/*
 * Lays out one relic pickup per relic sprite in rows of 15, 2 units apart starting at x = −15,
 * each row 3 units below the last.
 */
using UnityEngine;

public class LocalizationRoom : MonoBehaviour
{
    public RelicPickup relicPrefab;

    void Start()
    {
        int testRelicId = 0;
        for(int j = 0; j < 30; j++)
        {
            for(int i = 0; i < 15; i++)
            {
                Instantiate(relicPrefab, new Vector3((-15 + i*2), j * -3, 0), Quaternion.identity).relicID = testRelicId;
                testRelicId++;
                if(testRelicId >= GameManager.instance.relicSprites.Length)
                {
                    // Setting both counters to 100 ends both loops once every ID is placed.
                    j = 100;
                    i = 100;
                }
            }
        }
    }
}
