/*
 * Turns a player hitbox's base damage into the final damage dealt to an enemy. OnTriggerEnter2D
 * only handles the effects of contact, namely screen shake and blood. ReturnDamage does the
 * arithmetic: it checks the damageID tags against the run's relics, applies each matching
 * modifier, and may roll a critical hit. It returns a Vector2 whose x is the rounded damage and
 * whose y is 1 on a crit and 0 otherwise. Crit chance and crit damage are only set by the
 * StartInum coroutine 0.2 seconds after Start, so no crit can occur before then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerDamage : MonoBehaviour
{
    /// <summary>
    /// Base damage before any modifiers. When it is 0, contact spawns blood but does not shake the
    /// camera.
    /// </summary>
    public float damage = 0;
    CameraController cameraController;
    public bool spawnBlood = true;
    /// <summary>
    /// Tags describing this hit. GameManager.CheckDamageID tests them, and each tag enables a
    /// different group of modifiers in ReturnDamage.
    /// </summary>
    public List<int> damageID = new List<int>() { 0};
    /// <summary>
    /// Both crit fields stay 0 unless StartInum finds tag 2 in damageID.
    /// </summary>
    float critChance;
    float critDamage;
    public GameObject critPrefab;

    private void Awake()
    {
        cameraController = FindObjectOfType<CameraController>();
    }
    private void Start()
    {
        StartCoroutine("StartInum");
    }
    /// <summary>
    /// Sets 5% crit chance and +100% crit damage for tag-2 hitboxes. Relic 159 then scales the
    /// chance by its percent value, so a value of 40 gives 0.05 + 0.05 × 0.4 = 0.07.
    /// </summary>
    private IEnumerator StartInum()
    {
        yield return new WaitForSeconds(0.2f);
        if (GameManager.instance.CheckDamageID(damageID, 2))
        {
            critChance = 0.05f;
            critDamage = 1;
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(159))
        {
            critChance += critChance * GameManager.instance.GetRelicValue(159) * 0.01f;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {

        // Colliders on layer 17 are ignored even when they carry the Enemy tag.
        if (other.CompareTag("Enemy") && other.gameObject.layer != 17)
        {
            if (cameraController != null && damage > 0)
            {
                cameraController.ScreenShake(0.15f, 0.3f);
            }

            EnemyBase enemyBase = other.GetComponent<EnemyBase>();

            // Colliders without an EnemyBase get the camera shake but no blood.
            if (!enemyBase)
            {
                return;
            }

            if (spawnBlood && !enemyBase.isBossOrOther)
            {
                // Blood is placed using the parent's position, so this hitbox is expected to sit
                // under a parent transform.
                GameManager.instance.SpawnBlood(transform.parent.transform.position, other.gameObject.transform.position, enemyBase.bloodSpawnPosition, enemyBase.colorBlood);
            }
        }
    }

    /// <summary>
    /// Every modifier below multiplies newDamage, including the `+= newDamage * x` forms, so their
    /// order does not change the product. Rounding happens once at the end. Example: base 10 with
    /// relic 174 at 20 gives 12. Mathf.RoundToInt rounds a .5 result to the even integer, so 12.5
    /// becomes 12.
    /// </summary>
    public Vector2 ReturnDamage(Vector3 position)
    {
        float newDamage = damage;
        int crit = 0;
        //Blood Tide
        if (GameManager.instance.CheckDamageID(damageID, 17) && GameManager.instance.runSettings.currentRelics.Contains(174))
        {
            newDamage *= 1+ GameManager.instance.GetRelicValue(174) * 0.01f;
        }
       //Poison mist of protection
        if (GameManager.instance.CheckDamageID(damageID, 4))
        {

            if (GameManager.instance.runSettings.currentRelics.Contains(105))
            {
                newDamage *= 1+GameManager.instance.GetRelicValue(105)*0.01f;
            }

            if (GameManager.instance.runSettings.currentRelics.Contains(212))
            {
                // Relics 212, 213 and 211 reduce damage by their percent value. A value of 100
                // would make the damage 0.
                newDamage *= 1- GameManager.instance.GetRelicValue(212) * 0.01f;
            }
        }
        
        if (GameManager.instance.CheckDamageID(damageID, 5) && GameManager.instance.runSettings.currentRelics.Contains(213))
        {
            newDamage *= 1 - GameManager.instance.GetRelicValue(213)*0.01f;
        }
        ///Bloody boom
        if (GameManager.instance.CheckDamageID(damageID, 1))
        {
            if (GameManager.instance.redPaintDamage)
            {
                newDamage *= 3;
            }

            if (GameManager.instance.runSettings.currentRelics.Contains(153))
            {
                // Relic 153 multiplies by its raw value, not by a percentage.
                newDamage *= GameManager.instance.GetRelicValue(153);
            }

            if (GameManager.instance.runSettings.currentRelics.Contains(191) && GameManager.instance.runSettings.currentEnergy <= 0)
            {
                newDamage *= 1+GameManager.instance.GetRelicValue(191) * 0.01f;
                GameManager.instance.procketRelics.RelicProcked(191, 2);
            }
        }

        if (GameManager.instance.CheckDamageID(damageID, 2))
        {
            //Check for relics
            if (GameManager.instance.runSettings.currentRelics.Contains(12))
            {
                newDamage *= 1 + GameManager.instance.GetRelicValue(12) * 0.01f;
            }

            if (GameManager.instance.CheckDamageID(damageID, 18))
            {
                newDamage *= 2;
            }

            if (GameManager.instance.runSettings.currentRelics.Contains(27))
            {
                newDamage *= 1 + GameManager.instance.GetRelicValue(27) * 0.01f;
            }

            if (GameManager.instance.runSettings.currentRelics.Contains(33))
            {
                float critMultiplier = 1;
                // Adds the relic's percent once per missing point of regular HP. With max 6,
                // current 4 and value 10, the multiplier is 1 + 2 × 0.1 = 1.2.
                critMultiplier += (GameManager.instance.runSettings.playerMaxHP - GameManager.instance.runSettings.playerHealthHolder) * (GameManager.instance.GetRelicValue(33) * 0.01f);
                newDamage *= critMultiplier;
            }

            //Demon paw
            if (GameManager.instance.runSettings.currentRelics.Contains(74) && GameManager.instance.CheckDamageID(damageID, 13))
            {
                newDamage *= GameManager.instance.GetRelicValue(74);
                GameManager.instance.procketRelics.RelicProcked(74, 2);
            }
            //Samurai mind
            if (GameManager.instance.runSettings.currentRelics.Contains(142))
            {
                newDamage *= 1+ (GameManager.instance.statCounter.numberOfDifferentBeatenHardRooms * GameManager.instance.GetRelicValue(142) * 0.01f);
            }
            //Loyalty Card
            if (GameManager.instance.runSettings.currentRelics.Contains(143))
            {
                newDamage *= 1+GameManager.instance.statCounter.loyaltyCardCounter * GameManager.instance.GetRelicValue(143) * 0.01f;
            }
            //Lethal interest
            if (GameManager.instance.runSettings.currentRelics.Contains(168))
            {
                // The bonus is capped at +100%. With 50 coins and value 3, 1.5 is clamped to 1, so
                // the damage doubles.
                newDamage *= 1+ Mathf.Clamp(GameManager.instance.runSettings.coins * GameManager.instance.GetRelicValue(168) * 0.01f, 0, 1);
            }
            //Treasure Gluttony
            if (GameManager.instance.runSettings.currentRelics.Contains(177))
            {
                newDamage *= 1+GameManager.instance.GetRelicValue(177)*0.01f;
            }

            if (GameManager.instance.runSettings.currentRelics.Contains(208))
            {
                // Adds value% for each point of soul HP. With 3 soul HP and value 10, the damage
                // rises by 30%.
                newDamage += newDamage * (GameManager.instance.runSettings.playerSoulHP* GameManager.instance.GetRelicValue(208)*0.01f);
            }
            //Critical Success
            if (Random.Range(0f, 1f) < critChance)
            {
                // Applied after all the multipliers above. With critDamage 1, a crit doubles the
                // damage reached so far.
                newDamage += newDamage * critDamage;
                crit = 1;
                Instantiate(critPrefab, position + Vector3.up, Quaternion.identity);

                //Cursed star
                if (GameManager.instance.runSettings.currentRelics.Contains(73))
                {
                    int numberOfProjectiles = Mathf.RoundToInt(GameManager.instance.GetRelicValue(73));
                    // Spreads the projectiles evenly around a full circle. With 4 projectiles the
                    // step is 90, giving 0, 90, 180 and 270 degrees.
                    float rotation = 360 / numberOfProjectiles;
                    for (int i = 0; i < numberOfProjectiles; i++)
                    {
                        // Rotating Vector3.right about Vector3.down keeps the result in the x-z
                        // plane. The next line maps z onto y so the direction lies in the 2D
                        // plane.
                        Vector3 direction = (Quaternion.AngleAxis(rotation * i, Vector3.down) * Vector3.right);
                        direction = new Vector3(direction.x, direction.z).normalized;
                        // Each projectile starts 0.5 units out along its direction and gets a
                        // vector of length 5 in that direction.
                        Pooler.instance.EventPlayerProjectile(position + direction * 0.5f, direction.normalized * 5);           
                    }
                    GameManager.instance.procketRelics.RelicProcked(73, 2);
                }
                //Summoners Rehearsal
                if(GameManager.instance.runSettings.currentRelics.Contains(150))
                {
                    int numberOfZombies = Mathf.RoundToInt(GameManager.instance.GetRelicValue(150));
                    for (int i = 0; i < numberOfZombies; i++)
                    {
                        // Zombies are placed in a row to the left of the hit, 0.75 units apart.
                        GameManager.instance.skills.SpawnZombie(position + Vector3.left * i * 0.75f, false);
                    }
                    GameManager.instance.procketRelics.RelicProcked(150, 2);
                }
                GameManager.instance.statCounter.StatChange(20, 1);
            }
            //Curious fate
            if (GameManager.instance.runSettings.currentRelics.Contains(24) && Random.Range(0f,100f) < GameManager.instance.GetRelicValue(24))
            {
                Instantiate(GameManager.instance.eventPlayerExplosion, position + new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(0f, 0.4f)), Quaternion.identity);
                GameManager.instance.procketRelics.RelicProcked(24, 2);
            }
            ///Fool's chance
            if (GameManager.instance.runSettings.currentRelics.Contains(55) && Random.Range(0f, 100f) <= GameManager.instance.GetRelicValue(55))
            {
                newDamage *= 5;
                GameManager.instance.procketRelics.RelicProcked(55, 2);
            }
            //Risky business
            if (GameManager.instance.runSettings.currentRelics.Contains(211))
            {
                newDamage *= 1-GameManager.instance.GetRelicValue(211)*0.01f;
            }
        }

        // Only tagged groups touch newDamage. A hitbox whose damageID matches none of the checked
        // tags returns its base damage, rounded.
        return new Vector2(Mathf.RoundToInt(newDamage),crit);
    }

}
