/*
 * Spawns health pickups under the shared collectable container, picking the variant at random. A
 * running tally caps drops until ResetValues clears it, and DropHealth adds 1 for a single drop
 * and 2 for a double one.
 */
using UnityEngine;

public class PowerUpManager : MonoBehaviour
{
    public GameObject normalHealthDrop;
    public GameObject soulHealthDrop;
    public GameObject temporaryHealthDrop;
    public GameObject normal2xHealthDrop;
    public GameObject soul2xHealthDrop;
    public GameObject temporary2xHealthDrop;
    public int healthsSpawned;
    public AudioClip relicGainedSound;
    public AudioSource audio;
    public GameObject positivePuff;

    public void ResetValues()
    {
        healthsSpawned = 0;
    }

    public void DropHealth(Vector3 spawnPosition, bool overrideLimit = false)
    {
        // The cap is checked before adding, so the tally can pass it. At 2 a double drop still
        // spawns and leaves 4, after which only overrideLimit calls drop.
        if(healthsSpawned > 2 && overrideLimit == false)
        {
            return;
        }
        
        // Soul odds start at 20%, rise to 40% for outfit 2 and become certain with relic 117.
        // Relic 226 below replaces this roll with temporary drops.
        float dropSoulVariantChance = 0.2f;
        if(GameManager.instance.runSettings.selectedOutfitNum == 2)
        {
            dropSoulVariantChance = 0.4f;
        }
        
        if(GameManager.instance.runSettings.currentRelics.Contains(117))
        {
            dropSoulVariantChance = 1f;
            GameManager.instance.procketRelics.RelicProcked(117,2f);
        }

        float dropLargeHealthChance = 0.2f;
        if(GameManager.instance.runSettings.currentRelics.Contains(226))
        {
            // A roll above 0.2 picks the single drop, so each branch gives a double drop about 20%
            // of the time.
            if(Random.Range(0f,1f) > dropLargeHealthChance)
            {
                Instantiate(temporaryHealthDrop,spawnPosition,Quaternion.identity, GameManager.instance.collectableCloset.transform);
                healthsSpawned += 1;
            }
            else
            {
                Instantiate(temporary2xHealthDrop,spawnPosition,Quaternion.identity, GameManager.instance.collectableCloset.transform);
                healthsSpawned += 2;
            }
            GameManager.instance.procketRelics.RelicProcked(226,2f);
        }
        else
        {
            if(Random.Range(0f,1f) > dropSoulVariantChance)
            {
                if(Random.Range(0f,1f) > dropLargeHealthChance)
                {
                    Instantiate(normalHealthDrop,spawnPosition,Quaternion.identity, GameManager.instance.collectableCloset.transform);
                    healthsSpawned += 1;
                }
                else
                {
                    Instantiate(normal2xHealthDrop,spawnPosition,Quaternion.identity, GameManager.instance.collectableCloset.transform);
                    healthsSpawned += 2;
                }
            }
            else
            {
                if(Random.Range(0f,1f) > dropLargeHealthChance)
                {
                    Instantiate(soulHealthDrop,spawnPosition,Quaternion.identity, GameManager.instance.collectableCloset.transform);
                    healthsSpawned += 1;
                }
                else
                {
                    Instantiate(soul2xHealthDrop,spawnPosition,Quaternion.identity, GameManager.instance.collectableCloset.transform);
                    healthsSpawned += 2;
                }
            }
        }
    }

    public void PlayRelicGainedSound()
    {
        // PlayOneShot lets overlapping relic sounds play together instead of cutting each other
        // off.
        audio.PlayOneShot(relicGainedSound);
    }

}
