/*
 * Tracks coins, which are stored on the run settings, and shards, which are kept in this
 * component, and shows the coin total in a text object found by name. AddCurrency changes a
 * balance and, for gains only, updates the round tally, a lifetime stat and achievements.
 * IsEnoughCurrency checks a balance before spending. The remaining methods release coins through
 * the pooler, either spread over random walkable spots, piled at one place or dropped one by one
 * as a fountain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Currency : MonoBehaviour
{
    public int shardCount = 0;
    public Text coinText;
    public Text shardText;
    public int coinsThisRound = 0;
    public int shardsThisRound = 0;
    public GameObject coinPrefab;
    public bool chestMenuOpened;

    // Start is called before the first frame update
    void Start()
    {
        UpdateComponents();
        UpdateUI();
    }

    public void UpdateComponents()
    {
        // The text is looked up by object name, so a scene without CoinsText leaves the previous
        // reference in place.
        if (GameObject.Find("CoinsText") != null)
        {
            coinText = GameObject.Find("CoinsText").GetComponent<Text>();
        }
        UpdateUI();
    }

    public void UpdateUI()
    {
        if (coinText)
        {
            coinText.text = GameManager.instance.runSettings.coins.ToString();
        }
    }

    public void AddCurrency(int amount, int type)
    {
        if (type == 1)
        {
            GameManager.instance.runSettings.coins += amount;
            // A negative amount spends coins, and only gains count toward this round's tally and
            // the stats below.
            if(amount > 0)
            {
                coinsThisRound += amount;
            }
            // Relic 168 ties move speed to the coins held, so speed is recalculated on every
            // change.
            if(GameManager.instance.runSettings.currentRelics.Contains(168))
            {
                if(GameManager.instance.playerAttack)
                {
                    if(GameManager.instance.playerAttack.movement)
                    {
                        GameManager.instance.playerAttack.movement.CalculateMoveSpeed();
                    }
                }
            }
        }
        if(amount > 0 && type == 1)
        {
            GameManager.instance.statCounter.StatChange(23, amount);
            if(GameManager.instance.isSteamBuild)
            {
                if(GameManager.instance.saveLoad.allStatsCounter[23] >= 2000)
                    GameManager.instance.steamIntegration.UnlockAchievement("ACH_Collect2000Coins");
                if(GameManager.instance.runSettings.coins >= 1000 && !GameManager.instance.runSettings.anyPositiveModifierEnabled)
                    GameManager.instance.steamIntegration.UnlockAchievement("ACH_Carry1000Coins");
            }
        }
            UpdateUI();
    }

    public bool IsEnoughCurrency(int amount, int type)
    {
        // Type 1 is coins and type 2 is shards, and any other type reports not enough.
        if (type == 1)
        {
            if (amount <= GameManager.instance.runSettings.coins)
            {
                return (true);
            }
        }
        else if (type == 2)
        {
            if (amount <= shardCount)
            {
                return (true);
            }
        }
        return (false);
    }

    public void SpawnRandomSHAIT(int amount, int timesToSpawn)
    {
        StartCoroutine(Spawn(amount, timesToSpawn));
    }
    private IEnumerator Spawn(int amount, int timesToSpawn)
    {
        for(int i = 0; i < timesToSpawn; i++)
        {
            // This uses integer division: 10 coins over 3 spawns gives 3 per spot, 9 in total.
            SpawnCoins(GameManager.instance.GetRandomWalkableSMALL(), amount / timesToSpawn);
            yield return new WaitForSeconds(0.05f);
        }
    }

    public void SpawnCoins(Vector3 position, int amount)
    {
        // Each unit becomes one pooled coin at the same spot, and a zero or negative amount spawns
        // nothing.
        if (amount > 0)
        {
            do
            {
                Pooler.instance.Coin(position, 1);
                amount -= 1;
            }
            while (amount > 0);
        }
}
    public void CoinFountain(Vector3 position, int amount, float delay)
    {
        StartCoroutine(CoinFountainInum(position, amount, delay));
    }
    private IEnumerator CoinFountainInum(Vector3 position, int amount, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (amount > 0)
        {
            do
            {
                Pooler.instance.Coin(position, 1);
                // One coin drops every 0.05 seconds, so 20 coins take about one second after the
                // delay.
                yield return new WaitForSeconds(0.05f);
                amount -= 1;
            }
            while (amount > 0);
        }
    }
}
