/*
 * On player contact, spawns key text one unit above, grants one free upgrade, runs the
 * PowerUpPickUp pickup and counts a taken key.
 */
using UnityEngine;

public class BossRewardKey : MonoBehaviour
{
    public GameObject keyText;
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            Vector3 textPos = new Vector3(0f, 1f, 0);
            GameObject difText = Instantiate(keyText, transform.position + textPos, Quaternion.identity);
            GameManager.instance.runSettings.freeUpgrades += 1;
            GetComponent<PowerUpPickUp>().PickUp();
            GameManager.instance.statCounter.StatChange((int)StatCounter.posStatEnum.keysTaken, 1);
        }
    }
}
