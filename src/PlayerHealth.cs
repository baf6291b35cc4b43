/*
 * Owns the player's health, which is stored in GameManager.runSettings as regular, soul and
 * temporary HP. All changes go through HealthChange, which records stats, fires relic effects,
 * clamps regular HP to its maximum and refreshes the UI. OnTriggerEnter2D handles enemy
 * projectiles and lava: it rolls a miss, removes HP, applies knockback and starts the Invincible
 * coroutine. That coroutine blocks further hits and, 0.3 seconds later, decides between reviving
 * from an extra life and calling Death. Frost builds up from player-modifier areas, drains over
 * time, stuns the player once it passes 1, and PlayerMovement reads it to slow the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerHealth : MonoBehaviour
{
    HealthUI healthUI;
    /// <summary>
    /// True while Invincible is running. While set, projectile, lava and modifier contacts are all
    /// ignored.
    /// </summary>
    public bool isDamaged;
    public PlayerAttack playerAttack;
    public SpriteRenderer sprite;
    public Rigidbody2D body2D;
    SaveLoad saveLoad;
    public Animator myAnim;
    public GameObject missText;
    float missChance;
    /// <summary>
    /// Holds the running Invincible coroutine so a new one can stop it first, keeping only one
    /// timer active.
    /// </summary>
    Coroutine invincibilityCoroutine;
    public float invincibleTime = 1;
    /// <summary>
    /// Respawn point after lava, used only in the Tutorial scene.
    /// </summary>
    public Vector3 pastPosition = Vector3.one;
    public GameObject burnDust;
    public damageUI damageUI;
    public bool isDead;
    public Slider frostSlider;
    /// <summary>
    /// Ranges from 0 to 1 in practice. DecayFrost clamps it to 1 once it goes higher.
    /// </summary>
    public float currentFrost;
    /// <summary>
    /// Set for the whole FallInLava sequence to block re-entry and further hits.
    /// </summary>
    bool inLava;
    private void Start()
    {
        GameManager.instance.playerHealth = this;
        healthUI = FindObjectOfType<HealthUI>();
        saveLoad = GameManager.instance.saveLoad;
        invincibleTime = 1;
        pastPosition = Vector3.one;
        // Clamps health that was carried into the scene above a possibly lowered maximum.
        if (GameManager.instance.runSettings.playerHealthHolder > GameManager.instance.runSettings.playerMaxHP)
        {
            GameManager.instance.runSettings.playerHealthHolder = GameManager.instance.runSettings.playerMaxHP;
        }
        UpdateUI();
    }
    public void ChangeInvincibilityTime(float duration)
    {
        invincibleTime = duration;
    }
    public void UpdateUI()
    {
        healthUI.UpdateUI();
    }
    /// <summary>
    /// Each argument is a delta: negative deals damage, positive heals. Stats are recorded before
    /// the values are applied. Only regular HP is capped at playerMaxHP; soul and temporary HP have
    /// no upper bound here.
    /// </summary>
    public void HealthChange(int amountHP, int soulAmountHP = 0,int temporaryAmountHP = 0)
    {
        if (GameManager.instance.runSettings.currentRelics.Contains(86))
        {
            // With relic 86, changes to regular HP are discarded, both healing and damage.
            amountHP = 0;
        }

        if (amountHP > 0)
        {
            GameManager.instance.statCounter.StatChange(52, amountHP);
        }
        else if (amountHP < 0)
        {
            GameManager.instance.statCounter.StatChange(1, Mathf.Abs(amountHP));
        }

        if (soulAmountHP > 0)
        {
            GameManager.instance.statCounter.StatChange(53, soulAmountHP);
            if (GameManager.instance.runSettings.selectedOutfitNum == 2)
            {
                GameManager.instance.statCounter.StatChange(47, soulAmountHP);
            }
        }
        else if (soulAmountHP < 0)
        {
            GameManager.instance.statCounter.StatChange(2, Mathf.Abs(soulAmountHP));
            //Horror
            if (GameManager.instance.runSettings.currentRelics.Contains(128))
            {
                if (GameManager.instance.enemyListAlive.Count > 0)
                {
                    for (int i = 0; i < GameManager.instance.enemyListAlive.Count; i++)
                    {
                        if(!GameManager.instance.enemyListAlive[i].isBossOrOther)
                        {
                            GameManager.instance.enemyListAlive[i].TriggerFear(4);
                        }
                    }
                    GameManager.instance.procketRelics.RelicProcked(128, 2);
                }
            }
        }

        if (temporaryAmountHP > 0)
        {
            GameManager.instance.statCounter.StatChange(72, temporaryAmountHP);
        }
        else if (temporaryAmountHP < 0)
        {
            GameManager.instance.statCounter.StatChange(73, Mathf.Abs(temporaryAmountHP));
        }


        // Deltas are added without a lower bound. Death is detected later, in Invincible, when all
        // three pools are at or below 0.
        GameManager.instance.runSettings.playerHealthHolder += amountHP;
        GameManager.instance.runSettings.playerSoulHP += soulAmountHP;
        GameManager.instance.runSettings.playerTemporaryHP += temporaryAmountHP;
        if (amountHP + soulAmountHP + temporaryAmountHP < 0)
        {

            if (damageUI != null)
            {
                damageUI.TriggerDamageUI();
            }
            //Triptych
            if (GameManager.instance.runSettings.currentRelics.Contains(143))
            {
                if (GameManager.instance.statCounter.loyaltyCardCounter < 20)
                {
                    // Halves the counter only while it is below 20. For example, 15 becomes 7.
                    GameManager.instance.statCounter.loyaltyCardCounter = Mathf.FloorToInt(GameManager.instance.statCounter.loyaltyCardCounter / 2);
                }
            }
            GameManager.instance.statCounter.damageTakenRelicHunt = true;
        }
        if (GameManager.instance.runSettings.playerHealthHolder > GameManager.instance.runSettings.playerMaxHP)
        {
            GameManager.instance.runSettings.playerHealthHolder = GameManager.instance.runSettings.playerMaxHP;
        }

        if (amountHP < 0 || soulAmountHP < 0 || temporaryAmountHP < 0)
        {
            if (GameManager.instance.runSettings.currentRelics.Contains(38))
            {
                playerAttack.skills.ResetCooldowns();
                GameManager.instance.procketRelics.RelicProcked(38, 2);
            }
            if (GameManager.instance.runSettings.currentRelics.Contains(182))
            {
                Instantiate(playerAttack.groundBoom, transform.position + Vector3.down * 0.625f, Quaternion.identity);
                GameManager.instance.procketRelics.RelicProcked(182, 2);
            }
        }
        
        if (GameManager.instance.runSettings.selectedOutfitNum == 2)
        {
            if (soulAmountHP > 0)
            {
                // Outfit 2 turns soul HP gains into extra max energy, 3 per point.
                GameManager.instance.runSettings.extraMaxEnergy += soulAmountHP * 3;
            }
            else if (soulAmountHP < 0)
            {
                //Power draw
                if (GameManager.instance.runSettings.currentRelics.Contains(127))
                {
                    if (soulAmountHP < 0)
                    {
                        GameManager.instance.runSettings.extraMaxEnergy += soulAmountHP * Mathf.RoundToInt(GameManager.instance.GetRelicValue(127));
                        GameManager.instance.procketRelics.RelicProcked(127, 2);
                    }
                }
            }
            // Keeps extraMaxEnergy at -19 or higher.
            if (GameManager.instance.runSettings.extraMaxEnergy <= -20)
            {
                GameManager.instance.runSettings.extraMaxEnergy = -19;
            }
            // Rebuilds the energy UI after extraMaxEnergy changes. ChangeEnergyAmount(0) reapplies
            // the current energy without adding any.
            GameManager.instance.playerAttack.EnergySliderUiStart();
            GameManager.instance.playerAttack.ChangeEnergyAmount(0);
        }

        UpdateUI();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Rolling, invincibility and an ongoing lava fall all make the player immune to
        // projectiles and lava.
        if ((other.CompareTag("EnemyProjectile") || other.CompareTag("Lava")) && isDamaged == false && playerAttack.isRolling == false && inLava == false)
        {
            bool firstHit = false;
            if (other.CompareTag("Lava"))
            {
                StartCoroutine("FallInLava");
                currentFrost = 0;
                // Marks a lava contact. Such a hit can never miss, causes no knockback, and does
                // not start the invincibility timer here, because FallInLava starts it at the end.
                firstHit = true;
            }
            //burning galaxy
            if (GameManager.instance.runSettings.currentRelics.Contains(149))
            {
                int numberOfBalls = Mathf.RoundToInt(GameManager.instance.GetRelicValue(149));
                for (int i = 0; i < numberOfBalls; i++)
                {
                    // Spaces the waves evenly, starting at one step. With 4 balls the angles are
                    // 90, 180, 270 and 360.
                    Vector3 direction = (Quaternion.AngleAxis(360 / numberOfBalls * (i + 1), Vector3.down) * Vector3.right);
                    direction = new Vector3(direction.x, direction.z);
                    StartCoroutine(playerAttack.ShootAttackWaveIenum(direction.normalized, false, 0));
                }
                GameManager.instance.procketRelics.RelicProcked(149, 2);
            }
            //Miss chance calculation
            missChance = 0.01f;
            if (GameManager.instance.runSettings.currentRelics.Contains(35))
            {
                missChance += GameManager.instance.GetRelicValue(35) * 0.01f;
            }
            bool miss = false;
            float lowHealthBonus = 1;
            if (GameManager.instance.runSettings.playerHealthHolder+GameManager.instance.runSettings.playerSoulHP+GameManager.instance.runSettings.playerTemporaryHP <= 1)
            {
                lowHealthBonus = 2;
            }
            if (firstHit == true)
            {
                // A negative chance can never beat Random.Range(0, 1), so lava cannot miss.
                missChance = -1;   
            }
            if (Random.Range(0f, 1f) < missChance * lowHealthBonus)
            {
                miss = true;
                if (GameManager.instance.runSettings.currentRelics.Contains(35))
                {
                    GameManager.instance.procketRelics.RelicProcked(35, 2);
                }
                Instantiate(missText, transform.position + Vector3.up, Quaternion.identity);
                //Knowledge is power
                if (GameManager.instance.runSettings.currentRelics.Contains(63))
                {
                    GameManager.instance.currency.SpawnCoins(transform.position, Mathf.RoundToInt(GameManager.instance.GetRelicValue(63)));
                    GameManager.instance.procketRelics.RelicProcked(63, 2);
                }

                //lucky charm
                if (GameManager.instance.runSettings.currentRelics.Contains(65))
                {
                    HealthChange(0, Mathf.RoundToInt(GameManager.instance.GetRelicValue(65)), 0);
                    GameManager.instance.procketRelics.RelicProcked(65, 2);
                }
            }
            else
            {
                

                // Damage is taken from temporary HP first, then soul HP, then regular HP.
                // Mathf.Min keeps a hit from spilling over: a 2-point hit against 1 temporary HP
                // removes only that 1 point.
                int hitAmount = 1;
                //STRESS BALL
                if (GameManager.instance.runSettings.currentRelics.Contains(153))
                {
                    hitAmount = 2;
                    GameManager.instance.procketRelics.RelicProcked(153, 2);
                }
                if (GameManager.instance.runSettings.playerTemporaryHP > 0)
                {
                    HealthChange(0, 0, -Mathf.Min(hitAmount, GameManager.instance.runSettings.playerTemporaryHP));
                }
                else if (GameManager.instance.runSettings.playerSoulHP > 0)
                {
                    HealthChange(0, -Mathf.Min(hitAmount, GameManager.instance.runSettings.playerSoulHP), 0);
                }
                else
                {
                    HealthChange(-hitAmount, 0, 0);
                }
                UpdateUI();
                if (firstHit == false)
                {
                    // Knocks the player away from the source at speed 4. The flip sets the
                    // sprite's facing opposite to the knockback, so the player faces the source.
                    body2D.velocity = (transform.position - other.transform.position).normalized * 4;
                    if (body2D.velocity.x < 0)
                    {
                        transform.localScale = Vector3.one;
                    }
                    else
                    {
                        transform.localScale = new Vector3(-1, 1, 1);
                    }
                }

                playerAttack.CancelAttacking();
                currentFrost = 0;
                GameManager.instance.wasHitThisRoom = true;
                //Effect Relics
                if (GameManager.instance.runSettings.currentRelics.Contains(32))
                {
                    StartCoroutine(GameManager.instance.DoubleDamage());
                    GameManager.instance.procketRelics.RelicProcked(32, GameManager.instance.GetRelicValue(32));
                }
                if (GameManager.instance.runSettings.currentRelics.Contains(44))
                {
                    GameManager.instance.skills.SpawnZombies();
                    GameManager.instance.procketRelics.RelicProcked(44, 2);
                }
                //oppressiion
                if (GameManager.instance.runSettings.currentRelics.Contains(234))
                {
                    GameManager.instance.skills.FearExplosion(0);
                    GameManager.instance.procketRelics.RelicProcked(234, 2);
                }
            }

            if (firstHit == false)
            {
                if (invincibilityCoroutine != null)
                {
                    StopCoroutine(invincibilityCoroutine);
                }
                // A missed hit still grants invincibility, but with miss true the player is
                // neither stunned nor slowed.
                invincibilityCoroutine = StartCoroutine(Invincible(invincibleTime, miss));
            }
        }

        // Frost is only picked up while the player is not invincible, rolling or stunned.
        if(other.CompareTag("PlayerModifier") && !isDamaged && !playerAttack.isRolling && !playerAttack.playerStunned)
        {
            PlayerModifierAoe playerModifer = other.GetComponent<PlayerModifierAoe>();
            if(playerModifer.modifierType == PlayerModifierAoe.ModifierType.Frost)
            {
                GetFrosted(playerModifer.effectStrenght);
            }
        }
    }

    IEnumerator FallInLava()
    {
        if (inLava == true)
        {
            yield break;
        }
        inLava = true;
        myAnim.enabled = false;
        playerAttack.StopCoroutine("DodgeRoll");
        playerAttack.isDodging = false;
        playerAttack.canMove = false;
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        body2D.velocity = Vector3.zero;
        float duration = 0.5f;
        while (duration > 0)
        {
            // Fades the sprite from grey at 0.5 down to black over half a second. The colour value
            // is the time remaining.
            spriteRenderer.color = new Color(duration, duration, duration);
            duration -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(0.3f);
        Instantiate(burnDust, transform.position, Quaternion.identity);
        spriteRenderer.color = new Color(0,0,0,0);
        yield return new WaitForSeconds(0.5f);
        if (SceneManager.GetActiveScene().name == "Tutorial")
        {
            transform.position = pastPosition;
        }
        else
        {
            // Outside the Tutorial scene, the player respawns at a random walkable point instead
            // of pastPosition.
            transform.position = GameManager.instance.GetRandomWalkableSMALL();
        }
        myAnim.enabled = true;
        if (invincibilityCoroutine != null)
        {
            StopCoroutine(invincibilityCoroutine);
        }
        // Uses the full-hit path (miss false), so the post-fall timer also runs the death check
        // for a lava hit that emptied all HP.
        invincibilityCoroutine = StartCoroutine(Invincible(invincibleTime, false));
        inLava = false;
    }
    public void TriggerInvincibility(float duration)
    {
        if (invincibilityCoroutine != null)
        {
            StopCoroutine(invincibilityCoroutine);
        }
        invincibilityCoroutine = StartCoroutine(Invincible(duration, true));
    }
    /// <summary>
    /// Turns on the hit lock and the blink, waits 0.3 seconds, checks for death, releases movement,
    /// then stays invincible for invincibleDuration before clearing isDamaged.
    /// </summary>
    IEnumerator Invincible(float invincibleDuration, bool miss)
    {
        isDamaged = true;   
        if (miss == false)
        {
            playerAttack.canMove = false;
            myAnim.SetInteger("ActionNum", 7);
            // Drag 7 slows the knockback velocity during the stun.
            body2D.drag = 7;
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(64))
        {
            // Relic 64 lengthens the invincibility by its value out of 100.
            invincibleDuration *= 1 + GameManager.instance.GetRelicValue(64) / 100;
            GameManager.instance.procketRelics.RelicProcked(64, 2);
        }
        StopCoroutine("DamagedAlpha");
        StartCoroutine("DamagedAlpha");

        yield return new WaitForSeconds(0.3f);
        //Death bandaid fix
        if (GameManager.instance.runSettings.playerHealthHolder <= 0 && GameManager.instance.runSettings.playerSoulHP <= 0 && GameManager.instance.runSettings.playerTemporaryHP <= 0 )
        {
            if (GameManager.instance.runSettings.extraLives > 0)
            {
                //Phoenix feather
                if (GameManager.instance.runSettings.currentRelics.Contains(10) && GameManager.instance.runSettings.hasPhoenixEgg == false)
                {
                    GameManager.instance.procketRelics.RelicProcked(10, 2);
                }
                GameManager.instance.runSettings.extraLives -= 1;
                if (GameManager.instance.runSettings.playerMaxHP > 0)
                {
                    // Revives at full max HP, or at half with the phoenix egg, rounded down. For
                    // example, max 7 gives 3.
                    HealthChange(GameManager.instance.runSettings.hasPhoenixEgg ? Mathf.FloorToInt(GameManager.instance.runSettings.playerMaxHP/2f) : GameManager.instance.runSettings.playerMaxHP, 0, 0);
                }
                else
                {
                    // When max HP is 0, revives with soul HP instead: 6, or 3 with the egg.
                    HealthChange(0, GameManager.instance.runSettings.hasPhoenixEgg ? 3:6, 0);
                }
                if (GameManager.instance.runSettings.hasPhoenixEgg)
                {
                    Instantiate(GameManager.instance.phoenixExplosion, transform.position, Quaternion.identity);
                    GameManager.instance.runSettings.hasPhoenixEgg = false;
                    GameManager.instance.procketRelics.RelicProcked(162, 2);
                }
            }
            else
            {
                Death();
                // Exits before the unlock steps, so after death isDamaged stays true and movement
                // stays locked.
                yield break;
            }
        }
        if (miss == false)
        {
            myAnim.SetInteger("ActionNum", 0);
            body2D.drag = 0;
            playerAttack.canMove = true;
        }
        yield return new WaitForSeconds(invincibleDuration);
        StopCoroutine("DamagedAlpha");
        sprite.color = new Color(1, 1, 1, 1);
        isDamaged = false;
    }
    IEnumerator LoadDelay()
    {
        yield return new WaitForSeconds(1);
        FindObjectOfType<EndScreen>().OpenEndScreen();
    }
    public void Death()
    {
        isDead = true;
        // Marks the run as no longer saved, then opens the end screen after a one-second delay
        // through LoadDelay.
        GameManager.instance.saveLoad.hasSavedRun = false;
        myAnim.SetInteger("ActionNum", 8);
        playerAttack.canMove = false;
        body2D.velocity = Vector3.zero;
        StopCoroutine("DamagedAlpha");
        sprite.color = new Color(1, 1, 1, 1);
        StartCoroutine("LoadDelay");
    }

    /// <summary>
    /// Blinks between half and full opacity every 0.2 seconds until another method stops it.
    /// </summary>
    IEnumerator DamagedAlpha()
    {
        while (true)
        {
            sprite.color = new Color(1, 1, 1, 0.5f);
            yield return new WaitForSeconds(0.2f);
            sprite.color = new Color(1, 1, 1, 1);
            yield return new WaitForSeconds(0.2f);
        }
    }
    /// <summary>
    /// The first frost from 0 starts the slow decay. Pushing the total above 1 switches to
    /// DecayFrost.
    /// </summary>
    void GetFrosted(float frostStrenght)
    {
        if (currentFrost <= 0)
        {
            currentFrost += frostStrenght;
            StartCoroutine("StartFrost");
        }
        else
        {
            currentFrost += frostStrenght;
        }
        if(currentFrost > 1)
        {
            StartCoroutine("DecayFrost");
        }
    }
    IEnumerator DecayFrost()
    {
        // Stops the slow decay so the two coroutines do not both drain currentFrost.
        StopCoroutine("StartFrost");
        frostSlider.value = 1;
        currentFrost = 1;
        playerAttack.StunPlayer(2);
        while (currentFrost > 0)
        {
            // The slider snaps to fourteenths; a frost of 0.5 shows as 7/14. Here frost drains at
            // 0.5 per second, so a full bar empties in 2 seconds.
            frostSlider.value = Mathf.Round(currentFrost * 14) / 14;
            yield return null;
            currentFrost -= Time.deltaTime / 2;
        }
        frostSlider.value = 0;
        currentFrost = 0;
        frostSlider.gameObject.SetActive(false);
    }
    IEnumerator StartFrost()
    {
        frostSlider.gameObject.SetActive(true);
        while (currentFrost > 0)
        {
            frostSlider.value = Mathf.Round(currentFrost * 14) / 14;
            yield return null;
            // The slow drain is 0.1 per second, so 1 takes 10 seconds to reach 0.
            currentFrost -= Time.deltaTime / 10;
        }
        frostSlider.value = 0;
        currentFrost = 0;
        frostSlider.gameObject.SetActive(false);
    }
}
