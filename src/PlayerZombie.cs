/*
 * Drives a summoned zombie from spawn to its end. Start freezes pathfinding and applies relic and
 * outfit damage bonuses. StartInum then registers the zombie in currentZombiesList and enables
 * movement, after which Update retargets twice a second. Touching a live enemy or the boss
 * collider latches it on and runs ExecuteAttack, and touching an enemy projectile runs Death. Both
 * paths clear isAlive, which every trigger branch requires, so each zombie attacks or dies at most
 * once. Both also remove it from currentZombiesList, the count that caps hydra spawns.
 */
using System.Collections;
using UnityEngine;
using Pathfinding;
using UnityEngine.Rendering;

public class PlayerZombie : MonoBehaviour
{
    public Animator myAnim;
    public AIPath aiPath;
    public AIDestinationSetter destinationSetter;
    public Transform target;
    Rigidbody2D body2D;
    public SortingLayerControll sortingControl;
    public SpriteRenderer sprite;
    bool isAlive, isIdle;
    public PlayerDamage zombieDamage;
    public GameObject biteCollider;
    public AudioClip spawnSound;
    public AudioClip gruntSound;
    public AudioClip biteSound;
    public AudioClip deathSound;
    public AudioClip smashSound;
    public AudioClip explodeSound;
    float timer;

    // Start is called before the first frame update
    void Start()
    {
        body2D = GetComponent<Rigidbody2D>();
        aiPath.canMove = false;
        aiPath.enabled = false;
        aiPath.zPosition = Random.Range(-0.1f,0.1f);
        transform.position = new Vector3(transform.position.x, transform.position.y, aiPath.zPosition);

        if(GameManager.instance.runSettings.currentRelics.Contains(110))
        {
            zombieDamage.damageID.Add(1);
            zombieDamage.damageID.Add(2);
        }

        if(GameManager.instance.runSettings.selectedOutfitNum == 0)
        {
            // Only for outfit 0, each level of extraUpgrades[1] adds 15% of the base damage, e.g.
            // 10 damage at level 2 becomes 10 + 10 * 2 * 0.15 = 13.
            zombieDamage.damage += (zombieDamage.damage * GameManager.instance.runSettings.extraUpgrades[1] * 0.15f);
        }
            
        StartCoroutine("StartInum");
    }

    public void PlaySpawnSound()
    {
        // Each Play method passes its clip, a distinct integer from 1 to 6 and the zombie's
        // position to the shared PlayAudio, with pitch range 0.9 to 1.1.
        GameManager.instance.soundEffetcs.PlayAudio(spawnSound, 0.9f, 1.1f, 1f, 1, true, transform.position);
    }

    public void PlayGruntSound()
    {
        GameManager.instance.soundEffetcs.PlayAudio(gruntSound, 0.9f, 1.1f, 0.4f, 2, true, transform.position);
    }

    public void PlayBiteSound()
    {
        GameManager.instance.soundEffetcs.PlayAudio(biteSound, 0.9f, 1.1f, 0.692f, 3, true, transform.position);
    }

    public void PlayDeathSound()
    {
        GameManager.instance.soundEffetcs.PlayAudio(deathSound, 0.9f, 1.1f, 1f, 4, true, transform.position);
    }

    public void PlaySmashSound()
    {
        GameManager.instance.soundEffetcs.PlayAudio(smashSound, 0.9f, 1.1f, 1f, 5, true, transform.position);
    }

    public void PlayExplodeSound()
    {
        GameManager.instance.soundEffetcs.PlayAudio(explodeSound, 0.9f, 1.1f, 1f, 6, true, transform.position);
    }

    public void AddExplosionDamageID()
    {
        zombieDamage.damageID.Add(17);
    }

    public void MakeBigger()
    {
        // The two relics stack multiplicatively, so values 20 and 10 give 1.2 * 1.1 = 1.32 times
        // the current scale. Repeated calls compound; MakeNormal or latching onto an enemy resets
        // the scale to one.
        if(GameManager.instance.runSettings.currentRelics.Contains(111))
        {
            float extraSizeMuiltiplier = (1 + (GameManager.instance.GetRelicValue(111) * 0.01f));
            transform.localScale *= extraSizeMuiltiplier;
        }
        if(GameManager.instance.runSettings.currentRelics.Contains(172))
        {
            float extraSizeMuiltiplier = (1 + (GameManager.instance.GetRelicValue(172) * 0.01f));
            transform.localScale *= extraSizeMuiltiplier;
        }
    }

    public void MakeNormal()
    {
        transform.localScale = Vector3.one;
    }

    public void StartVanish()
    {
        // Without a saved BloodSplaterVanishTime setting the zombie never fades; otherwise any
        // running fade restarts from the beginning.
        if(PlayerPrefs.HasKey("BloodSplaterVanishTime"))
        {
            StopCoroutine("Vanish");
            StartCoroutine("Vanish");
        }
    }

    IEnumerator Vanish()
    {
        yield return new WaitForSeconds(0.5f);
        float vanishTime = 10f;

        vanishTime = PlayerPrefs.GetInt("BloodSplaterVanishTime");
        
        // A stored value of 10 or more skips fading entirely, so the body stays visible.
        if(vanishTime < 10)
        {
            yield return new WaitForSeconds(vanishTime);
            vanishTime = 1f;
            // The fade lasts about one second. Each frame moves the color a deltaTime fraction
            // toward zero alpha, so it eases out, and the final assignment makes it fully
            // transparent.
            while(vanishTime > 0)
            {
                sprite.color = Color32.Lerp(sprite.color, sprite.color * new Vector4(1f,1f,1f,0f),1 * Time.deltaTime);
                vanishTime -= Time.deltaTime;
                yield return null;
            }
            sprite.color = new Color32(0,0,0,0);
        }
    }

    IEnumerator StartInum()
    {
        // The zombie joins the list after 0.3 seconds, with Contains preventing a duplicate entry.
        // It starts moving and sets isAlive a second later, so triggers are ignored until then.
        yield return new WaitForSeconds(0.3f);

        if(!GameManager.instance.skills.currentZombiesList.Contains(this))
        {
            GameManager.instance.skills.currentZombiesList.Add(this);
        }

        yield return new WaitForSeconds(1f);
        aiPath.canMove = true;
        aiPath.enabled = true;
        isAlive = true;
    }

    void Update()
    {
        if(isAlive == true)
        {
            // Retargeting runs on a 0.5-second countdown and passes true, so the random-pick
            // branch is the one used.
            if(timer <= 0f)
            {
                FindClosestEnemy(true);
                timer = 0.5f;
            }
            timer -= Time.deltaTime;
        }
    }

    void FindClosestEnemy(bool findRandom)
    {
        // A current target is kept while it is a live enemy or the collider named
        // ColliderForPlayerStuff. A dead or destroyed target falls through to a new search.
        if(target != null)
        {
            if(target.CompareTag("Enemy"))
            {
                if(target.GetComponent<EnemyBase>().isAlive == true)
                {
                    return;
                }
            }
            else if(target.name == "ColliderForPlayerStuff")
            {
                return;
            }
        }

        target = null;
        EnemyBase[] enemyList = GameManager.instance.enemyListAlive.ToArray();
        // With no enemies alive, the setter gets null and the zombie goes idle; isIdle keeps a
        // second Idle coroutine from starting.
        if(enemyList.Length < 1)
        {
            destinationSetter.target = target;
            if(target == null && isIdle == false)
            {
                StartCoroutine("Idle");
            }
            return;
        }

        if(findRandom == true)
        {
            target = enemyList[Random.Range(0,enemyList.Length)].transform;
            destinationSetter.target = target;
        }
        else
        {
            // In the nearest search, null and dead entries are skipped, and the setter ends on the
            // closest live enemy within 10000 units.
            float closestDistance = 10000f;

            for (int i = 0; i < enemyList.Length; i++)
            {
                if(enemyList[i] != null)
                {
                    float distanceToTarget = Vector3.Distance(transform.position, enemyList[i].transform.position);
                    if(distanceToTarget < closestDistance && enemyList[i].isAlive == true)
                    {
                        closestDistance = distanceToTarget;
                        target = enemyList[i].transform;
                        destinationSetter.target = target;
                    }
                }
            }
        }

        if(target == null)
        {
            destinationSetter.target = target;
        }

        if(target == null && isIdle == false)
        {
            StartCoroutine("Idle");
        }
    }

    IEnumerator Idle()
    {
        isIdle = true;
        aiPath.enabled = false;
        myAnim.SetInteger("ActionNum", -1);
        // Idle waits with the agent disabled and animation state -1 until a later search sets
        // target, then restores state 0 and pathing.
        while(target == null)
        {
            yield return null;
        }
        myAnim.SetInteger("ActionNum", 0);
        isIdle = false;
        aiPath.enabled = true;
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if(other.CompareTag("Enemy") && isAlive == true)
        {
            if(other.GetComponent<EnemyBase>() && other.GetComponent<EnemyBase>().isAlive == true)
            {
                // Cancels any running Idle or Vanish before attaching. The zombie is reset to unit
                // scale, snapped 0.3125 units left of the enemy with a tiny z jitter, and parented
                // to it so it moves along.
                StopAllCoroutines();
                transform.localScale = Vector3.one;
                transform.position = other.transform.position + new Vector3(-0.3125f,0f, Random.Range(-0.01f,0.01f));
                transform.SetParent(other.gameObject.transform);
                StopCoroutine("ExecuteAttack");
                StartCoroutine("ExecuteAttack");
            }
        }
        else if(other.gameObject.name == "ColliderForPlayerStuff" && isAlive == true)
        {
            StopAllCoroutines();
            transform.localScale = Vector3.one;
            transform.position = other.transform.position + new Vector3(-0.3125f,0f, Random.Range(-0.01f,0.01f));
            transform.SetParent(other.gameObject.transform);
            // For the boss collider, sorting follows the boss sprite rather than the collider,
            // with priority 110 on level 2.
            sortingControl.customParent = other.GetComponent<BossColliderForPlayerStuff>().bossSpriteRenderer.gameObject;
            sortingControl.inheritParentPosition = true;
            if(GameManager.instance.runSettings.levelNumber == 2)
            {
                sortingControl.priorityNum = 110;
            }
            StopCoroutine("ExecuteAttack");
            StartCoroutine("ExecuteAttack");
        }
        else if(other.CompareTag("EnemyProjectile") && isAlive == true)
        {
            StopAllCoroutines();
            StartCoroutine("Death");
        }
    }

    IEnumerator Death()
    {
        isAlive = false;
        aiPath.canMove = false;
        aiPath.canSearch = false;

        if(GameManager.instance.skills.currentZombiesList.Contains(this))
        {
            GameManager.instance.skills.currentZombiesList.Remove(this);
        }

        // Hydra copies spawn only while fewer than 50 zombies are registered. This zombie has
        // already been removed, so it does not count toward the cap.
        if(GameManager.instance.runSettings.currentRelics.Contains(22) && GameManager.instance.skills.currentZombiesList.Count < 50)
        {
            SpawnHydraZombies();
            GameManager.instance.procketRelics.RelicProcked(22,2f);
        }
        
        if(GameManager.instance.runSettings.currentRelics.Contains(112))
        {
            // With relic 112 the body is not destroyed: after the state-3 animation it is
            // unparented and its collider disabled, as at the end of ExecuteAttack. Without that
            // relic it is destroyed after one second.
            myAnim.SetInteger("ActionNum", 3);
            GameManager.instance.procketRelics.RelicProcked(112,2f);
            yield return new WaitForSeconds(0.5f);
            body2D.simulated = true;
            transform.SetParent(null);
            GetComponent<Collider2D>().enabled = false;
        }
        else
        {
            myAnim.SetInteger("ActionNum", 4);
            yield return new WaitForSeconds(1f);
            Destroy(gameObject);
        }
    }

    void SpawnHydraZombies()
    {
        int numOfSpawn = Mathf.RoundToInt(GameManager.instance.GetRelicValue(22));
        for (int i = 0; i < numOfSpawn; i++)
        {
            // Copies sit 0.6 apart from ((-n + 1) / 2) * 0.6, using integer division. For example,
            // n = 3 gives -0.6, 0 and 0.6, while n = 2 gives 0 and 0.6 because -1 / 2 truncates to
            // 0. A rounded value of zero or less spawns none.
            GameManager.instance.skills.SpawnZombie(transform.position + new Vector3((((-numOfSpawn+1) / 2) * 0.6f)+(i * 0.6f),0,0), false);
        }
    }

    IEnumerator ExecuteAttack()
    {
        // Clearing isAlive first stops OnTriggerStay2D from restarting this attack each frame.
        // Frozen physics keeps the zombie riding its parent without being pushed.
        isAlive = false;
        aiPath.canMove = false;
        aiPath.enabled = false;
        body2D.simulated = false;
        body2D.velocity = Vector3.zero;
        body2D.isKinematic = true;
        myAnim.SetInteger("ActionNum", 2);

        // Without relic 20 the bite collider turns on twice, for 0.3 seconds each and 0.3 seconds
        // apart; with it, the zombie goes straight to state 3.
        if(!GameManager.instance.runSettings.currentRelics.Contains(20))
        {
            yield return new WaitForSeconds(0.1f);
            biteCollider.SetActive(true);
            yield return new WaitForSeconds(0.3f);
            biteCollider.SetActive(false);
            yield return new WaitForSeconds(0.3f);
            biteCollider.SetActive(true);
            yield return new WaitForSeconds(0.3f);
            biteCollider.SetActive(false);
        }

        myAnim.SetInteger("ActionNum", 3);
        yield return new WaitForSeconds(0.5f);
        body2D.simulated = true;
        transform.SetParent(null);
        GetComponent<Collider2D>().enabled = false;

        if(GameManager.instance.skills.currentZombiesList.Contains(this))
        {
            GameManager.instance.skills.currentZombiesList.Remove(this);
        }

        sortingControl.inheritParentPosition = false;
        transform.SetParent(null);
        sortingControl.priorityNum = 2;

    }
}
