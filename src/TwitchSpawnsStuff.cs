using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Index i of counterTexts, twitchSpawnVotes and SpawnThing's itemID all refer to the same feature:
/// 0 enemy, 1 health, 2 energy.
/// </summary>
public class TwitchSpawnsStuff : MonoBehaviour {
    public TextMeshProUGUI[] counterTexts;

    public bool twitchIntegrationEnabled = false;

    public GameObject spawnZap;

    /// <summary>
    /// It registers itself and stays active only when connected with the feature on. Otherwise it
    /// deactivates, so no votes are handled.
    /// </summary>
    void Start() {
        if (GameManager.instance.twitch.hasConnected && GameManager.instance.twitch.chatSpawnsStuff) { //If we are connected to Twitch chat and we have enabled it - then turn on the script
            twitchIntegrationEnabled = true;
            GameManager.instance.twitchSpawsStuff = this;
            UpdateUI();
        }
        else
            gameObject.SetActive(false); //Otherwise, make sure it is turned off
    }

    public void UpdateUI() {
        for (int i = 0; i < counterTexts.Length; i++) {
            // Both counts are compared on each call, so lowering the threshold below a current
            // count spawns on the next update.
            if (GameManager.instance.runSettings.twitchSpawnVotes[i] >= GameManager.instance.saveLoad.twitchSettings[0]) {
                StartCoroutine(SpawnThing(i)); //Spawn the thing that people voted for
                // The count is reset before the text is drawn, so the counter shows 0 / N right
                // after a spawn.
                GameManager.instance.runSettings.twitchSpawnVotes[i] = 0;
            }

            counterTexts[i].text = GameManager.instance.runSettings.twitchSpawnVotes[i].ToString() + " / " + GameManager.instance.saveLoad.twitchSettings[0].ToString(); //Update the UI
        }
    }


    IEnumerator SpawnThing(int itemID) {
        // One position is used for both the zap and the spawn, so the effect marks where the item
        // appears.
        Vector3 spawnPosition = GameManager.instance.GetRandomWalkableSMALL();
        Instantiate(spawnZap, spawnPosition, Quaternion.identity); //Animation
        // If this object is deactivated during the wait, Unity stops the coroutine and nothing
        // spawns.
        yield return new WaitForSeconds(1f);

        switch (itemID) {
            case 0: //Spawn a random enemy at the spawn position
                GameManager.instance.SpawnRandomEnemy(spawnPosition, null);
                if (SceneManager.GetActiveScene().name == "GM_EnemyCount") { //Because the enemy count mode destroys enemies with zero health - we need to keep track of the enemy count
                    GM_EnemyCount enemyCountScript = GameObject.FindObjectOfType<GM_EnemyCount>();
                    enemyCountScript.numberOfEnemies++;
                    enemyCountScript.enemyCount++;
                    enemyCountScript.UpdateNumbers();
                }
                break;
            case 1: //Drop Health powerup
                GameManager.instance.GetComponent<PowerUpManager>().DropHealth(spawnPosition, true);
                break;
            case 2: //Drop energy
                Instantiate(GameManager.instance.energyDrop, spawnPosition, Quaternion.identity, GameManager.instance.collectableCloset.transform);
                break;
        }
    }
}
