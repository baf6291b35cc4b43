/*
 * Spawns leftover pickups again when the scene starts, as long as relic 144 is owned. Start
 * registers this component as GameManager.instance.collectableCloset, then walks the first entries
 * of runSettings.remainingCollectablesList. For each entry whose name matches a health or energy
 * drop, it reports relic 144 as triggered and spawns the matching prefab at a random position,
 * parented under this object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CollectableCloset : MonoBehaviour {
    private Vector3 spawnPosition;

    void Start() {
        // This must come first, because the Instantiate calls below parent each drop under
        // GameManager.instance.collectableCloset, which points to this object only after this
        // line.
        GameManager.instance.collectableCloset = this;

        if (GameManager.instance.runSettings.currentRelics.Contains(144)) {

            // The loop runs once per point of the relic's rounded value, for at most as many
            // leftovers as remainingCollectablesList holds.
            for (int i = 0; i < Mathf.Min(Mathf.RoundToInt(GameManager.instance.GetRelicValue(144)), GameManager.instance.runSettings.remainingCollectablesList.Count); i++) {
                // In GM_Traps a drop lands within −3 to 3 on x and −3 to 2 on y of the player; in
                // other scenes GetRandomWalkableSMALL picks the point.
                if (SceneManager.GetActiveScene().name == "GM_Traps") {
                    spawnPosition = GameManager.instance.playerAttack.transform.position + new Vector3(Random.Range(-3f, 3f), Random.Range(-3f, 2f), 0);
                }
                else {
                    spawnPosition = GameManager.instance.GetRandomWalkableSMALL();
                }

                //we check if any of the picups are left to grab, 
                if (GameManager.instance.runSettings.remainingCollectablesList[i].StartsWith("HealthDrop1")) {
                    // RelicProcked(144) is called once for each drop, just before that drop is
                    // created.
                    GameManager.instance.procketRelics.RelicProcked(144);
                    Instantiate(GameManager.instance.powerUpManager.normalHealthDrop, spawnPosition, Quaternion.identity, GameManager.instance.collectableCloset.transform);
                }
                else if (GameManager.instance.runSettings.remainingCollectablesList[i].StartsWith("HealthDrop2")) {
                    GameManager.instance.procketRelics.RelicProcked(144);
                    Instantiate(GameManager.instance.powerUpManager.normal2xHealthDrop, spawnPosition, Quaternion.identity, GameManager.instance.collectableCloset.transform);
                }
                else if (GameManager.instance.runSettings.remainingCollectablesList[i].Contains("SoulHealthDrop1")) {
                    GameManager.instance.procketRelics.RelicProcked(144);
                    Instantiate(GameManager.instance.powerUpManager.soulHealthDrop, spawnPosition, Quaternion.identity, GameManager.instance.collectableCloset.transform);
                }
                else if (GameManager.instance.runSettings.remainingCollectablesList[i].Contains("SoulHealthDrop2")) {
                    GameManager.instance.procketRelics.RelicProcked(144);
                    Instantiate(GameManager.instance.powerUpManager.soul2xHealthDrop, spawnPosition, Quaternion.identity, GameManager.instance.collectableCloset.transform);
                }
                else if (GameManager.instance.runSettings.remainingCollectablesList[i].Contains("TemporaryHealthDrop1")) {
                    GameManager.instance.procketRelics.RelicProcked(144);
                    Instantiate(GameManager.instance.powerUpManager.temporaryHealthDrop, spawnPosition, Quaternion.identity, GameManager.instance.collectableCloset.transform);
                }
                else if (GameManager.instance.runSettings.remainingCollectablesList[i].Contains("TemporaryHealthDrop2")) {
                    GameManager.instance.procketRelics.RelicProcked(144);
                    Instantiate(GameManager.instance.powerUpManager.temporary2xHealthDrop, spawnPosition, Quaternion.identity, GameManager.instance.collectableCloset.transform);
                }
                else if (GameManager.instance.runSettings.remainingCollectablesList[i].Contains("EnergyDrop")) {
                    GameManager.instance.procketRelics.RelicProcked(144);
                    Instantiate(GameManager.instance.energyDrop, spawnPosition, Quaternion.identity, GameManager.instance.collectableCloset.transform);
                }
            }
        }
    }
}
