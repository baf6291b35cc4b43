/*
 * Keeps Unity ObjectPool instances for short-lived effects, pickups and projectiles so they are
 * reused rather than instantiated and destroyed on every spawn. Start builds one pool per prefab.
 * Each create callback clones the prefab under this object and records the clone in a matching
 * list. Each get callback activates the instance and passes it the matching Kill method, which
 * returns it to its own pool. Other code reaches the public spawn methods through the static
 * instance; each takes an object from a pool and then sets its position and data. After every
 * scene load the lists are swept to drop destroyed entries and release anything still active, and
 * ResetCrystalProjectiles tears down and rebuilds one pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.SceneManagement;

/// <summary>
/// The pool fields are only assigned in Start, so a spawn method called before this component's
/// Start has run would find its pool field still null.
/// </summary>
public class Pooler : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake only while it is still null, so the first Pooler to wake keeps the slot
    /// and a later one leaves it unchanged.
    /// </summary>
    public static Pooler instance;

    /// <summary>
    /// Holds every instance this pool has created, whether active or released, because ObjectPool
    /// does not expose the objects it has handed out; OnSceneLoaded walks these lists to find them.
    /// </summary>
    private List<SpriteChanger> smallPuffList = new List<SpriteChanger>();
    /// <summary>
    /// Prefab cloned by the create callback of the pool below; the list and pool in each group of
    /// three fields belong together in the same way.
    /// </summary>
    [SerializeField] private SpriteChanger smallPuff;
    private ObjectPool<SpriteChanger> _pool_smallPuff;

    private List<PropDebris> propDebrisList = new List<PropDebris>();
    [SerializeField] private PropDebris propDebris;
    private ObjectPool<PropDebris> _pool_propDebris;

    private List<Coin> coinList = new List<Coin>();
    [SerializeField] private Coin coin;
    private ObjectPool<Coin> _pool_coin;

    /// <summary>
    /// Experience pickups reuse the Coin type but have their own prefab, list and pool, so coins
    /// and experience never trade instances.
    /// </summary>
    private List<Coin> experienceList = new List<Coin>();
    [SerializeField] private Coin experience;
    private ObjectPool<Coin> _pool_experience;

    private List<LightCrystalProjectile> eventProjectileList = new List<LightCrystalProjectile>();
    [Header("PROJECTILES")]
    [SerializeField] private LightCrystalProjectile eventProjectile;
    private ObjectPool<LightCrystalProjectile> _pool_eventProjectile;

    private List<LightCrystalProjectile> eventPlayerProjectileList = new List<LightCrystalProjectile>();
    [SerializeField] private LightCrystalProjectile eventPlayerProjectile;
    private ObjectPool<LightCrystalProjectile> _pool_eventPlayerProjectile;

    private List<LightCrystalProjectile> crystalPlayerProjectileList = new List<LightCrystalProjectile>();
    [SerializeField] private LightCrystalProjectile crystalPlayerProjectile;
    private ObjectPool<LightCrystalProjectile> _pool_crystalPlayerProjectile;

    private List<PlayerMuzzle> playerMuzzleList = new List<PlayerMuzzle>();
    [SerializeField] private PlayerMuzzle playerMuzzle;
    private ObjectPool<PlayerMuzzle> _pool_playerMuzzle;

    /// <summary>
    /// The blood splatter list is the only one whose sweep in OnSceneLoaded also clears a sprite on
    /// release.
    /// </summary>
    private List<BloodSpatter> bloodSplaterList = new List<BloodSpatter>();
    [Header("ENEMY STUFF")]
    [SerializeField] private BloodSpatter bloodSplater;
    private ObjectPool<BloodSpatter> _pool_bloodSplater;

    /// <summary>
    /// One list per squirt pool, matched by number to the pools and to the prefab index below (list
    /// 1 goes with index 0).
    /// </summary>
    private List<SpriteChanger> bloodSquirtsList1 = new List<SpriteChanger>();
    private List<SpriteChanger> bloodSquirtsList2 = new List<SpriteChanger>();
    private List<SpriteChanger> bloodSquirtsList3 = new List<SpriteChanger>();
    private List<SpriteChanger> bloodSquirtsList4 = new List<SpriteChanger>();
    private List<SpriteChanger> bloodSquirtsList5 = new List<SpriteChanger>();
    /// <summary>
    /// Five squirt prefabs, one per pool; indices 0 to 4 are read lazily, the first time each pool
    /// has to create an instance, so the array needs at least five entries by then.
    /// </summary>
    [SerializeField] private SpriteChanger[] bloodSquirts;
    private ObjectPool<SpriteChanger> _pool_bloodSquirts1;
    private ObjectPool<SpriteChanger> _pool_bloodSquirts2;
    private ObjectPool<SpriteChanger> _pool_bloodSquirts3;
    private ObjectPool<SpriteChanger> _pool_bloodSquirts4;
    private ObjectPool<SpriteChanger> _pool_bloodSquirts5;

    private void Awake()
    {
        // A second Pooler does not replace the first, so calls through instance keep reaching the
        // first one's pools.
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// ObjectPool arguments are create, on-get, on-release, on-destroy, collection check, default
    /// capacity and max size. Default capacity only sizes the pool's internal stack, so nothing is
    /// instantiated up front. The max of 10000 caps how many released instances are kept; a release
    /// beyond it runs the destroy callback. With the collection check off, a double release is not
    /// detected.
    /// </summary>
    private void Start()
    {
        // In the get, release and destroy lambdas the parameter has the same name as the prefab
        // field and hides it, so there it is the pooled instance; only the create lambda uses the
        // prefab field.
        _pool_smallPuff = new ObjectPool<SpriteChanger>(() =>
        {
            // Parenting to this transform keeps every pooled object under the Pooler in the
            // hierarchy.
            SpriteChanger newSmallPuff = Instantiate(smallPuff, transform);
            smallPuffList.Add(newSmallPuff);
            return newSmallPuff;
        }, smallPuff =>
        {
            smallPuff.gameObject.SetActive(true);
            // Init runs inside Get, before the spawn method sets the position and other data, so
            // anything Init reads still holds the values from the instance's previous use.
            smallPuff.Init(KillSmallPoof);
        }, smallPuff =>
        {
            // Release only deactivates; position, sprite, color and other data stay as they were
            // until the next spawn overwrites them.
            smallPuff.gameObject.SetActive(false);
        }, smallPuff =>
        {
            // Runs when the pool is over its max size on release or when it is cleared; the list
            // keeps the destroyed reference until OnSceneLoaded removes it.
            Destroy(smallPuff.gameObject);
        }, false, 100, 10000);


        _pool_propDebris = new ObjectPool<PropDebris>(() =>
        {
            PropDebris newPropDebris = Instantiate(propDebris, transform);
            propDebrisList.Add(newPropDebris);
            return newPropDebris;
        }, propDebris =>
        {
            propDebris.gameObject.SetActive(true);
            propDebris.Init(KillPropDebris);
        }, propDebris =>
        {
            propDebris.gameObject.SetActive(false);
        }, propDebris =>
        {
            Destroy(propDebris.gameObject);
        }, false, 300, 10000);


        _pool_coin = new ObjectPool<Coin>(() =>
        {
            Coin newCoin = Instantiate(coin, transform);
            coinList.Add(newCoin);
            return newCoin;
        }, coin =>
        {
            coin.gameObject.SetActive(true);
            coin.Init(KillCoin);
        }, coin =>
        {
            coin.gameObject.SetActive(false);
        }, coin =>
        {
            Destroy(coin.gameObject);
        }, false, 100, 10000);


        _pool_experience = new ObjectPool<Coin>(() =>
        {
            Coin newExperience = Instantiate(experience, transform);
            experienceList.Add(newExperience);
            return newExperience;
        }, experience =>
        {
            experience.gameObject.SetActive(true);
            experience.Init(KillExperience);
        }, experience =>
        {
            experience.gameObject.SetActive(false);
        }, experience =>
        {
            Destroy(experience.gameObject);
        }, false, 100, 10000);

        _pool_eventProjectile = new ObjectPool<LightCrystalProjectile>(() =>
        {
            LightCrystalProjectile newEventProjectile = Instantiate(eventProjectile, transform);
            eventProjectileList.Add(newEventProjectile);
            return newEventProjectile;
        }, eventProjectile =>
        {
            eventProjectile.gameObject.SetActive(true);
            eventProjectile.Init(KillEventProjectile);
        }, eventProjectile =>
        {
            eventProjectile.gameObject.SetActive(false);
        }, eventProjectile =>
        {
            Destroy(eventProjectile.gameObject);
        }, false, 100, 10000);

        _pool_eventPlayerProjectile = new ObjectPool<LightCrystalProjectile>(() =>
        {
            LightCrystalProjectile newEventPlayerProjectile = Instantiate(eventPlayerProjectile, transform);
            eventPlayerProjectileList.Add(newEventPlayerProjectile);
            return newEventPlayerProjectile;
        }, eventPlayerProjectile =>
        {
            eventPlayerProjectile.gameObject.SetActive(true);
            eventPlayerProjectile.Init(KillEventPlayerProjectile);
        }, eventPlayerProjectile =>
        {
            eventPlayerProjectile.gameObject.SetActive(false);
        }, eventPlayerProjectile =>
        {
            Destroy(eventPlayerProjectile.gameObject);
        }, false, 200, 10000);

        _pool_crystalPlayerProjectile = new ObjectPool<LightCrystalProjectile>(() =>
        {
            LightCrystalProjectile newCrystalPlayerProjectile = Instantiate(crystalPlayerProjectile, transform);
            crystalPlayerProjectileList.Add(newCrystalPlayerProjectile);
            return newCrystalPlayerProjectile;
        }, crystalPlayerProjectile =>
        {
            crystalPlayerProjectile.gameObject.SetActive(true);
            crystalPlayerProjectile.Init(KillCrystalPlayerProjectile);
        }, crystalPlayerProjectile =>
        {
            crystalPlayerProjectile.gameObject.SetActive(false);
        }, crystalPlayerProjectile =>
        {
            Destroy(crystalPlayerProjectile.gameObject);
        }, false, 200, 10000);

        _pool_playerMuzzle = new ObjectPool<PlayerMuzzle>(() =>
        {
            PlayerMuzzle newPlayerMuzzle = Instantiate(playerMuzzle, transform);
            playerMuzzleList.Add(newPlayerMuzzle);
            return newPlayerMuzzle;
        }, playerMuzzle =>
        {
            playerMuzzle.gameObject.SetActive(true);
            playerMuzzle.Init(KillPlayerMuzzle);
        }, playerMuzzle =>
        {
            playerMuzzle.gameObject.SetActive(false);
        }, playerMuzzle =>
        {
            Destroy(playerMuzzle.gameObject);
        }, false, 200, 10000);

        _pool_bloodSplater = new ObjectPool<BloodSpatter>(() =>
        {
            BloodSpatter newBloodSplater = Instantiate(bloodSplater, transform);
            bloodSplaterList.Add(newBloodSplater);
            return newBloodSplater;
        }, bloodSplater =>
        {
            bloodSplater.gameObject.SetActive(true);
            bloodSplater.Init(KillBloodSplatter);
        }, bloodSplater =>
        {
            bloodSplater.gameObject.SetActive(false);
        }, bloodSplater =>
        {
            // The splatter pool starts with the smallest stack capacity, 20; it still grows up to
            // the same 10000 cap.
            Destroy(bloodSplater.gameObject);
        }, false, 20, 10000);


        // The five squirt pools differ only in the prefab index, the list they add to and the Kill
        // method they pass, so each instance always goes back to the pool that made it.
        _pool_bloodSquirts1 = new ObjectPool<SpriteChanger>(() =>
        {
            SpriteChanger newBloodSquirt = Instantiate(bloodSquirts[0], transform);
            bloodSquirtsList1.Add(newBloodSquirt);
            return newBloodSquirt;
        }, bloodSquirts =>
        {
            bloodSquirts.gameObject.SetActive(true);
            bloodSquirts.Init(KillBloodSquirt1);
        }, bloodSquirts =>
        {
            bloodSquirts.gameObject.SetActive(false);
        }, bloodSquirts =>
        {
            Destroy(bloodSquirts.gameObject);
        }, false, 100, 10000);
        _pool_bloodSquirts2 = new ObjectPool<SpriteChanger>(() =>
        {
            SpriteChanger newBloodSquirt = Instantiate(bloodSquirts[1], transform);
            bloodSquirtsList2.Add(newBloodSquirt);
            return newBloodSquirt;
        }, bloodSquirts =>
        {
            bloodSquirts.gameObject.SetActive(true);
            bloodSquirts.Init(KillBloodSquirt2);
        }, bloodSquirts =>
        {
            bloodSquirts.gameObject.SetActive(false);
        }, bloodSquirts =>
        {
            Destroy(bloodSquirts.gameObject);
        }, false, 100, 10000);
        _pool_bloodSquirts3 = new ObjectPool<SpriteChanger>(() =>
        {
            SpriteChanger newBloodSquirt = Instantiate(bloodSquirts[2], transform);
            bloodSquirtsList3.Add(newBloodSquirt);
            return newBloodSquirt;
        }, bloodSquirts =>
        {
            bloodSquirts.gameObject.SetActive(true);
            bloodSquirts.Init(KillBloodSquirt3);
        }, bloodSquirts =>
        {
            bloodSquirts.gameObject.SetActive(false);
        }, bloodSquirts =>
        {
            Destroy(bloodSquirts.gameObject);
        }, false, 100, 10000);
        _pool_bloodSquirts4 = new ObjectPool<SpriteChanger>(() =>
        {
            SpriteChanger newBloodSquirt = Instantiate(bloodSquirts[3], transform);
            bloodSquirtsList4.Add(newBloodSquirt);
            return newBloodSquirt;
        }, bloodSquirts =>
        {
            bloodSquirts.gameObject.SetActive(true);
            bloodSquirts.Init(KillBloodSquirt4);
        }, bloodSquirts =>
        {
            bloodSquirts.gameObject.SetActive(false);
        }, bloodSquirts =>
        {
            Destroy(bloodSquirts.gameObject);
        }, false, 100, 10000);
        _pool_bloodSquirts5 = new ObjectPool<SpriteChanger>(() =>
        {
            SpriteChanger newBloodSquirt = Instantiate(bloodSquirts[4], transform);
            bloodSquirtsList5.Add(newBloodSquirt);
            return newBloodSquirt;
        }, bloodSquirts =>
        {
            bloodSquirts.gameObject.SetActive(true);
            bloodSquirts.Init(KillBloodSquirt5);
        }, bloodSquirts =>
        {
            bloodSquirts.gameObject.SetActive(false);
        }, bloodSquirts =>
        {
            Destroy(bloodSquirts.gameObject);
        }, false, 100, 10000);
    }
    #region SCENE MANAGEMENT
    /// <summary>
    /// Paired with OnDisable so the handler is added once per enable and removed when the Pooler is
    /// disabled or destroyed.
    /// </summary>
    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    /// <summary>
    /// Returns every live pooled object to its pool after a scene load and drops list entries whose
    /// objects have been destroyed.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Walks backward so RemoveAt does not shift an unvisited entry into the current index.
        // Unity's == treats a destroyed object as null, so entries destroyed by pool overflow, a
        // pool Clear or a scene change are pruned here.
        for (int i = smallPuffList.Count - 1; i > -1; i--)
        {
            if (smallPuffList[i] == null)
            {
                smallPuffList.RemoveAt(i);
            }
            else
            {
                // Only active instances are released; inactive ones are already sitting in the
                // pool, and with the collection check off a second release would push the same
                // instance onto the pool's stack twice.
                if (smallPuffList[i].gameObject.activeSelf == true)
                {
                    _pool_smallPuff.Release(smallPuffList[i]);
                }
            }
        }

        for (int i = propDebrisList.Count - 1; i > -1; i--)
        {
            if (propDebrisList[i] == null)
            {
                propDebrisList.RemoveAt(i);
            }
            else
            {
                if (propDebrisList[i].gameObject.activeSelf == true)
                {
                    _pool_propDebris.Release(propDebrisList[i]);
                }
            }
        }

        for (int i = coinList.Count - 1; i > -1; i--)
        {
            if (coinList[i] == null)
            {
                coinList.RemoveAt(i);
            }
            else
            {
                if (coinList[i].gameObject.activeSelf == true)
                {
                    _pool_coin.Release(coinList[i]);
                }
            }
        }

        for (int i = experienceList.Count - 1; i > -1; i--)
        {
            if (experienceList[i] == null)
            {
                experienceList.RemoveAt(i);
            }
            else
            {
                if (experienceList[i].gameObject.activeSelf == true)
                {
                    _pool_experience.Release(experienceList[i]);
                }
            }
        }

        for (int i = eventProjectileList.Count - 1; i > -1; i--)
        {
            if (eventProjectileList[i] == null)
            {
                eventProjectileList.RemoveAt(i);
            }
            else
            {
                if (eventProjectileList[i].gameObject.activeSelf == true)
                {
                    _pool_eventProjectile.Release(eventProjectileList[i]);
                }
            }
        }

        for (int i = eventPlayerProjectileList.Count - 1; i > -1; i--)
        {
            if (eventPlayerProjectileList[i] == null)
            {
                eventPlayerProjectileList.RemoveAt(i);
            }
            else
            {
                if (eventPlayerProjectileList[i].gameObject.activeSelf == true)
                {
                    _pool_eventPlayerProjectile.Release(eventPlayerProjectileList[i]);
                }
            }
        }

        for (int i = crystalPlayerProjectileList.Count - 1; i > -1; i--)
        {
            if (crystalPlayerProjectileList[i] == null)
            {
                crystalPlayerProjectileList.RemoveAt(i);
            }
            else
            {
                if (crystalPlayerProjectileList[i].gameObject.activeSelf == true)
                {
                    _pool_crystalPlayerProjectile.Release(crystalPlayerProjectileList[i]);
                }
            }
        }

        for (int i = playerMuzzleList.Count - 1; i > -1; i--)
        {
            if (playerMuzzleList[i] == null)
            {
                playerMuzzleList.RemoveAt(i);
            }
            else
            {
                if (playerMuzzleList[i].gameObject.activeSelf == true)
                {
                    _pool_playerMuzzle.Release(playerMuzzleList[i]);
                }
            }
        }

        for (int i = bloodSplaterList.Count - 1; i > -1; i--)
        {
            if (bloodSplaterList[i] == null)
            {
                bloodSplaterList.RemoveAt(i);
            }
            else
            {
                if (bloodSplaterList[i].gameObject.activeSelf == true)
                {
                    _pool_bloodSplater.Release(bloodSplaterList[i]);
                    // Runs after Release has deactivated the spatter; the normal KillBloodSplatter
                    // path leaves the sprite in place.
                    bloodSplaterList[i].spriteRenderer.sprite = null;
                }
            }
        }

        for (int i = bloodSquirtsList1.Count - 1; i > -1; i--)
        {
            if (bloodSquirtsList1[i] == null)
            {
                bloodSquirtsList1.RemoveAt(i);
            }
            else
            {
                if (bloodSquirtsList1[i].gameObject.activeSelf == true)
                {
                    _pool_bloodSquirts1.Release(bloodSquirtsList1[i]);
                }
            }
        }
        for (int i = bloodSquirtsList2.Count - 1; i > -1; i--)
        {
            if (bloodSquirtsList2[i] == null)
            {
                bloodSquirtsList2.RemoveAt(i);
            }
            else
            {
                if (bloodSquirtsList2[i].gameObject.activeSelf == true)
                {
                    _pool_bloodSquirts2.Release(bloodSquirtsList2[i]);
                }
            }
        }
        for (int i = bloodSquirtsList3.Count - 1; i > -1; i--)
        {
            if (bloodSquirtsList3[i] == null)
            {
                bloodSquirtsList3.RemoveAt(i);
            }
            else
            {
                if (bloodSquirtsList3[i].gameObject.activeSelf == true)
                {
                    _pool_bloodSquirts3.Release(bloodSquirtsList3[i]);
                }
            }
        }
        for (int i = bloodSquirtsList4.Count - 1; i > -1; i--)
        {
            if (bloodSquirtsList4[i] == null)
            {
                bloodSquirtsList4.RemoveAt(i);
            }
            else
            {
                if (bloodSquirtsList4[i].gameObject.activeSelf == true)
                {
                    _pool_bloodSquirts4.Release(bloodSquirtsList4[i]);
                }
            }
        }
        for (int i = bloodSquirtsList5.Count - 1; i > -1; i--)
        {
            if (bloodSquirtsList5[i] == null)
            {
                bloodSquirtsList5.RemoveAt(i);
            }
            else
            {
                if (bloodSquirtsList5[i].gameObject.activeSelf == true)
                {
                    _pool_bloodSquirts5.Release(bloodSquirtsList5[i]);
                }
            }
        }
    }
    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
    #endregion

    /// <summary>
    /// Get reuses a released instance or creates one, and runs the get callback before the position
    /// is set.
    /// </summary>
    public void SmallPuff(Vector3 spawnPosition)
    {
        SpriteChanger newSmallPuff = _pool_smallPuff.Get();
        newSmallPuff.transform.position = spawnPosition;
        return;
    }

    /// <summary>
    /// Sprite and starting velocity are applied after Get, so debris pieces from one prefab can
    /// look different and fly off in different directions.
    /// </summary>
    public void PropDebris(Vector3 spawnPosition, Sprite sprite, Vector3 startVelocity)
    {
        PropDebris newPropDebris = _pool_propDebris.Get();
        newPropDebris.transform.position = spawnPosition;
        newPropDebris.spriteRenderer.sprite = sprite;
        newPropDebris.body2D.velocity = startVelocity;
        return;
    }

    /// <summary>
    /// Worth is set after Init has already run, so Init cannot see the new amount.
    /// </summary>
    public void Coin(Vector3 spawnPosition, int amount)
    {
        Coin newCoin = _pool_coin.Get();
        newCoin.transform.position = spawnPosition;
        newCoin.worth = amount;
        return;
    }

    /// <summary>
    /// Experience pickups are scaled by their amount, so larger amounts give larger pickups up to
    /// full size.
    /// </summary>
    public void Experience(Vector3 spawnPosition, float amount)
    {
        Coin newExperience = _pool_experience.Get();
        newExperience.transform.position = spawnPosition;
        newExperience.xPworth = amount;
        // Scale is 1 - (4 - amount) * 0.15, clamped to 0.45..1. For example amount 4 gives 1,
        // amount 2 gives 0.7, amount 0 gives 0.4 which clamps to 0.45, and amount 10 gives 1.9
        // which clamps to 1. Any amount from 4 up shows at full size, and any amount below about
        // 0.33 shows at the minimum.
        newExperience.transform.localScale = Vector3.one * Mathf.Clamp(1 - ((4 - amount) * 0.15f), 0.45f, 1);
        return;
    }

    /// <summary>
    /// The three projectile methods differ only in which pool they draw from; velocity is set after
    /// Get, once the object is active.
    /// </summary>
    public void EventProjectile(Vector3 spawnPosition, Vector3 velocity)
    {
        LightCrystalProjectile newEventProjectile = _pool_eventProjectile.Get();
        newEventProjectile.transform.position = spawnPosition;
        newEventProjectile.body2D.velocity = velocity;
        return;
    }

    public void EventPlayerProjectile(Vector3 spawnPosition, Vector3 velocity)
    {
        LightCrystalProjectile newEventPlayerProjectile = _pool_eventPlayerProjectile.Get();
        newEventPlayerProjectile.transform.position = spawnPosition;
        newEventPlayerProjectile.body2D.velocity = velocity;
        return;
    }

    public void CrystalPlayerProjectile(Vector3 spawnPosition, Vector3 velocity)
    {
        LightCrystalProjectile newCrystalPlayerProjectile = _pool_crystalPlayerProjectile.Get();
        newCrystalPlayerProjectile.transform.position = spawnPosition;
        newCrystalPlayerProjectile.body2D.velocity = velocity;
        return;
    }

    /// <summary>
    /// Only position and rotation are set; the muzzle's own Init decides what happens next.
    /// </summary>
    public void PlayerMuzzle(Vector3 spawnPosition, Quaternion rotation)
    {
        PlayerMuzzle newPlayerMuzzle = _pool_playerMuzzle.Get();
        newPlayerMuzzle.transform.position = spawnPosition;
        newPlayerMuzzle.transform.rotation = rotation;
        return;
    }

    /// <summary>
    /// Target, delay and color are set after Init has run inside Get, so the splatter must read
    /// them later than Init if it needs them.
    /// </summary>
    public void BloodSplatter(Vector3 spawnPosition, Vector3 spawnTarget, float spawnDelay, Color color)
    {
        BloodSpatter newBloodSplater = _pool_bloodSplater.Get();
        newBloodSplater.transform.position = spawnPosition;
        newBloodSplater.spawnTarget = spawnTarget;
        newBloodSplater.spawnDelay = spawnDelay;
        newBloodSplater.spriteRenderer.color = color;
        return;
    }

    /// <summary>
    /// Picks one of the five squirt prefabs at random, places it at the victim plus an offset, and
    /// orients it along the hitter-to-victim direction.
    /// </summary>
    public void BloodSquirt(Vector3 hitterPossition, Vector3 victimPosition, Vector3 plusSpawnPosition, Color32 color)
    {
        SpriteChanger newBloodSquirt;
        // The integer overload of Random.Range excludes its upper bound, so random is 0 to 4 and
        // each of the five pools is equally likely.
        int random = Random.Range(0, 5);
        switch (random)
        {
            case 0:
                newBloodSquirt = _pool_bloodSquirts1.Get();
                break;
            case 1:
                newBloodSquirt = _pool_bloodSquirts2.Get();
                break;
            case 2:
                newBloodSquirt = _pool_bloodSquirts3.Get();
                break;
            case 3:
                newBloodSquirt = _pool_bloodSquirts4.Get();
                break;
            case 4:
                newBloodSquirt = _pool_bloodSquirts5.Get();
                break;
            default:
                newBloodSquirt = new SpriteChanger();
                break;
        }
        // Component-wise sum of victim position and offset, e.g. victim (1, 2, 0) plus offset (0,
        // 0.5, 0) gives (1, 2.5, 0).
        newBloodSquirt.transform.position = new Vector3(victimPosition.x + plusSpawnPosition.x, victimPosition.y + plusSpawnPosition.y, victimPosition.z + plusSpawnPosition.z);
        // Points from hitter to victim, so the squirt faces away from the hitter.
        Vector3 targetDirection = victimPosition - hitterPossition;
        // Uses negative Z as the up vector, so the roll of the resulting rotation lies in the 2D
        // X-Y plane.
        newBloodSquirt.transform.rotation = Quaternion.LookRotation(targetDirection, new Vector3(0, 0, -1));
        // X angle of 180 flips the squirt; it is kept when the hitter is at or to the right of the
        // victim, and set to 0 only when the hitter is strictly to the left, e.g. hitter x 0 and
        // victim x 2 gives 0.
        float yScale = 180;
        if (hitterPossition.x < victimPosition.x)
        {
            yScale = 0;
        }
        // The Z angle is the LookRotation's Z minus its X, both read before the new angles are
        // written, and Y is forced to 0.
        newBloodSquirt.transform.eulerAngles = new Vector3(yScale, 0, newBloodSquirt.transform.eulerAngles.z - newBloodSquirt.transform.eulerAngles.x);
        // The Color32 is compared after implicit conversion to Color. White leaves the current
        // tint, so a reused squirt keeps the color from its earlier spawn and a fresh one keeps
        // the prefab's.
        if (color != Color.white)
        {
            newBloodSquirt.spriteRenderer.color = color;
        }
    }
    #region DISABLE METHODS
    /// <summary>
    /// Handed to the instance in the pool's get callback; Release runs the release callback, which
    /// deactivates the object, or destroys it when the pool is over its max size.
    /// </summary>
    private void KillSmallPoof(SpriteChanger objectToKill)
    {
        _pool_smallPuff.Release(objectToKill);
        return;
    }

    /// <summary>
    /// Each Kill method below releases into exactly one pool, so passing an instance from another
    /// pool would mix the pools.
    /// </summary>
    private void KillPropDebris(PropDebris objectToKill)
    {
        _pool_propDebris.Release(objectToKill);
        return;
    }

    private void KillCoin(Coin objectToKill)
    {
        _pool_coin.Release(objectToKill);
        return;
    }

    private void KillExperience(Coin objectToKill)
    {
        _pool_experience.Release(objectToKill);
        return;
    }

    private void KillEventProjectile(LightCrystalProjectile objectToKill)
    {
        _pool_eventProjectile.Release(objectToKill);
        return;
    }

    private void KillEventPlayerProjectile(LightCrystalProjectile objectToKill)
    {
        _pool_eventPlayerProjectile.Release(objectToKill);
        return;
    }

    private void KillCrystalPlayerProjectile(LightCrystalProjectile objectToKill)
    {
        _pool_crystalPlayerProjectile.Release(objectToKill);
        return;
    }

    private void KillPlayerMuzzle(PlayerMuzzle objectToKill)
    {
        _pool_playerMuzzle.Release(objectToKill);
        return;
    }

    private void KillBloodSplatter(BloodSpatter objectToKill)
    {
        _pool_bloodSplater.Release(objectToKill);
        return;
    }

    /// <summary>
    /// Squirt Kill methods are numbered to match their pools, so a squirt from pool 1 is always
    /// returned by KillBloodSquirt1.
    /// </summary>
    private void KillBloodSquirt1(SpriteChanger objectToKill)
    {
        _pool_bloodSquirts1.Release(objectToKill);
        return;
    }

    private void KillBloodSquirt2(SpriteChanger objectToKill)
    {
        _pool_bloodSquirts2.Release(objectToKill);
        return;
    }

    private void KillBloodSquirt3(SpriteChanger objectToKill)
    {
        _pool_bloodSquirts3.Release(objectToKill);
        return;
    }

    private void KillBloodSquirt4(SpriteChanger objectToKill)
    {
        _pool_bloodSquirts4.Release(objectToKill);
        return;
    }

    private void KillBloodSquirt5(SpriteChanger objectToKill)
    {
        _pool_bloodSquirts5.Release(objectToKill);
        return;
    }
    #endregion

    /// <summary>
    /// Destroys all crystal player projectiles and starts over with an empty list and a new pool;
    /// the next CrystalPlayerProjectile call clones the prefab again.
    /// </summary>
    public void ResetCrystalProjectiles()
    {
        for (int i = 0; i < crystalPlayerProjectileList.Count; i++)
        {
            // Releasing first puts the active projectiles into the pool, so the Clear below runs
            // the destroy callback on them along with the ones already there.
            if (crystalPlayerProjectileList[i].gameObject.activeSelf == true)
            {
                _pool_crystalPlayerProjectile.Release(crystalPlayerProjectileList[i]);
            }
        }
        // Emptied before the pool is rebuilt so the list only tracks instances made by the new
        // pool.
        crystalPlayerProjectileList.Clear();
        // Clear runs the destroy callback on every instance the pool holds, so only projectiles
        // that are inactive by now are destroyed.
        _pool_crystalPlayerProjectile.Clear();

        // Same callbacks, capacity 200 and max 10000 as in Start; the create lambda adds to the
        // list emptied above.
        _pool_crystalPlayerProjectile = new ObjectPool<LightCrystalProjectile>(() =>
        {
            LightCrystalProjectile newCrystalPlayerProjectile = Instantiate(crystalPlayerProjectile, transform);
            crystalPlayerProjectileList.Add(newCrystalPlayerProjectile);
            return newCrystalPlayerProjectile;
        }, crystalPlayerProjectile =>
        {
            crystalPlayerProjectile.gameObject.SetActive(true);
            crystalPlayerProjectile.Init(KillCrystalPlayerProjectile);
        }, crystalPlayerProjectile =>
        {
            crystalPlayerProjectile.gameObject.SetActive(false);
        }, crystalPlayerProjectile =>
        {
            Destroy(crystalPlayerProjectile.gameObject);
        }, false, 200, 10000);
    }
}
