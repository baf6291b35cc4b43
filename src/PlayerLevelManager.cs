/*
 * Runs the in-run player level: an XP bar whose maximum grows with level, XP orbs spawned from
 * kills, room clears and bosses, and a level-up that gilds the bar and turns the room stairs blue.
 * Progress is kept in GameManager.runSettings, and this component mirrors it in the UI. Once a
 * level-up sets nextLevelReady, further XP is banked without moving the bar.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerLevelManager : MonoBehaviour
{
    public Slider xpBar;
    public Image fill;
    public Sprite goldenFillSprite;
    public TextMeshProUGUI levelText;
    public float maxXpForLevel;
    public AudioSource audio;
    public AudioClip levelUpSound;
    public float xpGainedInThisLevel;

    public string relicDescriptionGoldColor = "<color=#E5B740>1</color>";

    public GameObject experiencePrefab;
    
    /// <summary>
    /// With a max level of 0 the object is deactivated, so Start does not run while it stays
    /// inactive, but it still registers itself with GameManager.
    /// </summary>
    void Awake()
    {
        if (GameManager.instance.runSettings.playerMaxLevel == 0)
        {
            gameObject.SetActive(false);
        }
        GameManager.instance.playerLevelManager = this;
    }

    private void Start()
    {
        SetMaxXpPerLevel();
        xpBar.value = GameManager.instance.runSettings.currentXp;
        levelText.text = GameManager.instance.runSettings.currentPlayerLevel.ToString(); 
        if (GameManager.instance.runSettings.currentPlayerLevel >= GameManager.instance.runSettings.playerMaxLevel)
        {
            xpBar.value = xpBar.maxValue;
            levelText.GetComponentInParent<Image>().enabled = true;
            levelText.text = "";
        }
        
        StartCoroutine(LateStart());
    }

    /// <summary>
    /// Runs after the first frame. A pending level-up restores the golden bar and blue stairs;
    /// otherwise GainXP(0) checks the saved XP against this level's maximum.
    /// </summary>
    private IEnumerator LateStart()
    {
        yield return new WaitForEndOfFrame();
        if (GameManager.instance.runSettings.nextLevelReady)
        {
            fill.sprite = goldenFillSprite;
            if (GameManager.instance.roomStairs != null)
            {
                GameManager.instance.roomStairs.ChangeToBlue();
            }
        }
        else
        {
            GainXP(0);
        }
    }

    private void SetMaxXpPerLevel()
    {
        int xpPerLevel = 45;
        if (GameManager.instance.runSettings.currentRelics.Contains(246))
        {
            xpPerLevel = 60;
        }


        // Each level needs 100 plus 45 per current level, or 60 per level with relic 246: level 2
        // needs 190 XP, or 220. Within this class the maximum is computed only here, from Start.
        maxXpForLevel = 100 + xpPerLevel * GameManager.instance.runSettings.currentPlayerLevel;
        xpBar.maxValue = maxXpForLevel;
    }

    public void GainXP(float xpAmount)
    {
        if (GameManager.instance.runSettings.currentPlayerLevel >= GameManager.instance.runSettings.playerMaxLevel)
        {
            return;
        }

        // While a level-up is pending, XP is still added to currentXp, but the bar and the level
        // stay where they are.
        if (GameManager.instance.runSettings.nextLevelReady == true)
        {
            GameManager.instance.runSettings.currentXp += xpAmount;
        }
        else
        {
            GameManager.instance.runSettings.currentXp += xpAmount;
            xpBar.value = GameManager.instance.runSettings.currentXp;
            if (GameManager.instance.runSettings.currentXp >= xpBar.maxValue)
            {                
                GameManager.instance.runSettings.nextLevelReady = true;
                
                // Only one level is gained per call, and currentXp goes back to 0 rather than
                // keeping the overflow.
                GameManager.instance.runSettings.currentPlayerLevel++;
                levelText.text = GameManager.instance.runSettings.currentPlayerLevel.ToString();
                
                fill.sprite = goldenFillSprite;
                if (GameManager.instance.roomStairs != null)
                {
                    GameManager.instance.roomStairs.ChangeToBlue();
                }

                audio.PlayOneShot(levelUpSound);
                if (GameManager.instance.runSettings.currentPlayerLevel >= GameManager.instance.runSettings.playerMaxLevel)
                {
                    levelText.GetComponentInParent<Image>().enabled = true;
                    levelText.text = "";
                }
                GameManager.instance.runSettings.currentXp = 0;
            }
        }
        
        if (GameManager.instance.runSettings.currentPlayerLevel >= GameManager.instance.runSettings.playerMaxLevel)
        {
            xpBar.value = xpBar.maxValue;
        }
    }

    /// <summary>
    /// A boss spawn gives 100 XP as 20 orbs at random walkable points. Other spawns give 5% of what
    /// is left of a 100 budget per level, or 30% for a room clear, so the first kill gives 5 and
    /// the next 4.75. Non-boss spawns in the four boss scenes give nothing.
    /// </summary>
    public void SpawnExperience(Vector3 spawnPosition, bool bossSpawn, bool roomClearReward = false)
    {
        if (GameManager.instance.runSettings.currentPlayerLevel >= GameManager.instance.runSettings.playerMaxLevel)
        {
            return;
        }

        if (bossSpawn == false)
        {
            if (SceneManager.GetActiveScene().name == "GM_Boss1" || SceneManager.GetActiveScene().name == "GM_Boss2" ||
                SceneManager.GetActiveScene().name == "GM_Boss3" || SceneManager.GetActiveScene().name == "GM_Boss4")
            {
                return;
            }
        }

        float xpForThisSpawn = bossSpawn ? 100 : (100 - xpGainedInThisLevel) * 0.05f;
        
        if (roomClearReward)
        {
            xpForThisSpawn = (100 - xpGainedInThisLevel) * 0.3f;
        }
        
        // This is counted even when the amount is under the 0.5 cut-off and nothing spawns.
        xpGainedInThisLevel += xpForThisSpawn;

        if (xpForThisSpawn > 0.5f)
        {
            // Splits the amount into 1–3 orbs (the int Range excludes 4), each random between 0.1
            // and what is left. The last orb, or one drawn when 0.1 or less is left, takes the
            // whole remainder.
            int spawnAmount = bossSpawn ? 20 : Random.Range(1, 4);
            for (int i = 0; i < spawnAmount; i++)
            {
                float xp = Random.Range(0.1f, bossSpawn ? 10f : xpForThisSpawn);

                if (i == spawnAmount - 1 || xpForThisSpawn <= 0.1f)
                {
                    xp = xpForThisSpawn;
                }

                xpForThisSpawn -= xp;
                Pooler.instance.Experience(bossSpawn ? GameManager.instance.GetRandomWalkableSMALL() : spawnPosition, xp);
            }
        }
    }
}
