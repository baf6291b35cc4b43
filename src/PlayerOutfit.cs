/*
 * Applies the run's selected outfit when the player spawns. Every player sprite gets that outfit's
 * material, and relic 66 spawns the necroCat prefab.
 */
using UnityEngine;

public class PlayerOutfit : MonoBehaviour
{
    public SpriteRenderer[] playerSprites;
    public GameObject[] outfitPackages;
    public GameObject necroCat;
    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < playerSprites.Length; i++)
        {
            playerSprites[i].material = GameManager.instance.playerMaterials[GameManager.instance.runSettings.selectedOutfitNum];
        }

        if(GameManager.instance.runSettings.selectedOutfitNum > 0)
        {
            // Outfit 0 has no package, so outfit n switches on outfitPackages[n - 1].
            outfitPackages[GameManager.instance.runSettings.selectedOutfitNum - 1].SetActive(true);
        }

        if(GameManager.instance.runSettings.currentRelics.Contains(66))
        {
            Instantiate(necroCat);
        }
    }
}
