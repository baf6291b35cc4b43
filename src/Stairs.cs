/*
 * Runs the exit staircase of a dungeon room: moving it (optionally) to a random walkable spot,
 * moving the player onto it, spawning a collectable closet and registering itself with
 * GameManager. Calling RoomCleared either starts a boss telegraph sequence or opens the stairs,
 * applies relic effects and updates stats. Each telegraph coroutine ends by marking the boss as
 * telegraphed and calling RoomCleared again; isTelegraphing then makes the check pass through, so
 * the stairs open. When a living player touches the open stairs, the run is marked, saved and
 * frozen, and LoadDelay picks the next scene one second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Stairs : MonoBehaviour
{
    /// <summary>
    /// Set by RoomCleared. It gates the exit trigger and makes later RoomCleared calls return
    /// early.
    /// </summary>
    public bool isOpened;
    Animator myAnim;
    public bool randomStartingLocation = true;
    public bool roomStairs = true;
    public bool isRelicHuntDeeperStaircase;
    public GameObject collectabaleCloset;

    //LEVEL UP VISUAL
    [Header("Level Up")]
    public Material blueMaterial;
    public SpriteRenderer sprite;

    public GameObject smallPuff;
    public GameObject particleSystemLevelUp;

    //BOSS TELEGRAPHING
    [Header("Boss Telegraphing")]
    public GameObject scarecrowZombie;
    public GameObject orbitalStrikePrefab;
    public GameObject swordStrike;
    public GameObject blueProjectile;
    public PinballPillar pinBallPillarPrefab;
    public AudioSource audioSource;
    public AudioClip bossTelegraphSound1, bossTelegraphSound2, bossTelegraphSound3, bossTelegraphSound4;
    /// <summary>
    /// Set when a sequence starts and not reset in this class, so the re-entrant RoomCleared call
    /// at the end of each sequence is not held up by the telegraph check again.
    /// </summary>
    bool isTelegraphing;
    /// <summary>
    /// TelegraphBoss1 fills this list and waits until its Count reaches zero before opening the
    /// stairs.
    /// </summary>
    public List<GameObject> zombies;
    void Start()
    {
        myAnim = GetComponent<Animator>();
        if (randomStartingLocation)
        {
            transform.position = GameManager.instance.GetRandomWalkableBIG();
        }
        if (roomStairs)
        {
            // The player is moved here unless both conditions hold: with tutorialNum 5 in GM_Boss4
            // the player stays where it is, while tutorialNum 5 in any other scene still moves.
            if (GameManager.instance.saveLoad.tutorialNum != 5 || SceneManager.GetActiveScene().name != "GM_Boss4")
            {
                FindObjectOfType<PlayerAttack>().transform.position = transform.position;
            }

            // The closet is spawned at the world origin, not at the stairs.
            Instantiate(collectabaleCloset, Vector3.zero, Quaternion.identity);
            // Registers this as the current room's stairs on GameManager.
            GameManager.instance.roomStairs = this;
        }
    }

    public void ChangeToBlue() 
    {
        StartCoroutine(ChangeToBlueInum());
    }

    /// <summary>
    /// Bursts eight pooled puffs one unit out on the four sides and four diagonals, waits 0.15
    /// seconds, then swaps in the blue material and enables the level-up particles.
    /// </summary>
    IEnumerator ChangeToBlueInum() 
    {
        Pooler.instance.SmallPuff(transform.position + Vector3.up);
        Pooler.instance.SmallPuff(transform.position + Vector3.down);
        Pooler.instance.SmallPuff(transform.position + Vector3.left);
        Pooler.instance.SmallPuff(transform.position + Vector3.right);
        Pooler.instance.SmallPuff(transform.position + Vector3.up + Vector3.left);
        Pooler.instance.SmallPuff(transform.position + Vector3.up + Vector3.right);
        Pooler.instance.SmallPuff(transform.position + Vector3.down + Vector3.left);
        Pooler.instance.SmallPuff(transform.position + Vector3.down + Vector3.right);
        yield return new WaitForSeconds(0.15f);
        sprite.material = blueMaterial;
        particleSystemLevelUp.SetActive(true);
    }

    public void RoomCleared()
    {
        // ShouldItTelegraphBoss is evaluated before isOpened. When it starts a sequence, this call
        // returns without opening, and the sequence calls RoomCleared again once it finishes.
        if(ShouldItTelegraphBoss() || isOpened)
        {
            return;
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(11))
        {
            // Relic 11 heals by its value rounded to the nearest integer.
            GameManager.instance.playerHealth.HealthChange(Mathf.RoundToInt(GameManager.instance.GetRelicValue(11)), 0, 0);
            GameManager.instance.procketRelics.RelicProcked(11, 2); 
        }

        if(GameManager.instance.runSettings.currentRelics.Contains(66))
        {
            FindObjectOfType<NecroCat>().DigUp();
        }

        myAnim.SetBool("IsOpen", true);
        isOpened = true;
        // Started by name so OnTriggerEnter2D can stop it by the same string before the arrow
        // appears.
        StartCoroutine("ArrowDelay");

        GameManager.instance.statCounter.StatChange((int)statTypes.roomsCleared, 1);
        GameManager.instance.runSettings.roomsClearedThisRun++;
        // The player's CoinMagnet child is scaled to 100 on every axis once the room is open.
        FindObjectOfType<PlayerMovement>().transform.Find("CoinMagnet").transform.localScale = new Vector3(100,100,100);

        // Element 4 of the current room array equal to 1 adds one to the hardRoomsCleared stat and
        // passes element 3 to AddDefeatedHardRooms.
        if (GameManager.instance.GetCurrentRoomArray()[4] == 1)
        {
            GameManager.instance.statCounter.StatChange((int)statTypes.hardRoomsCleared, 1);
        }
        if (GameManager.instance.GetCurrentRoomArray()[4] == 1)
        {
            GameManager.instance.statCounter.AddDefeatedHardRooms(GameManager.instance.GetCurrentRoomArray()[3]);
        }

        if (GameManager.instance.runSettings.currentRelics.Contains(143))
        {
            GameManager.instance.statCounter.LoyaltyCardCheck();
        }
    }

    IEnumerator ArrowDelay()
    {
        yield return new WaitForSeconds(3.5f);
        myAnim.SetBool("Arrow", true);
    }


    private void OnTriggerEnter2D(Collider2D other)
    {
        // Health, soul and temporary HP are summed, so a player with 0 health, 0 soul and 1
        // temporary HP can still exit.
        if (other.CompareTag("Player") && isOpened && (GameManager.instance.runSettings.playerHealthHolder + GameManager.instance.runSettings.playerSoulHP + GameManager.instance.runSettings.playerTemporaryHP > 0))
        {
            if (GameManager.instance.runSettings.currentRelics.Contains(144))
            {
                // With relic 144, the remaining collectable list is rebuilt from the names of
                // every child under the closet at the moment of exit.
                GameManager.instance.runSettings.remainingCollectablesList = new List<string>();
                foreach (Transform child in GameManager.instance.collectableCloset.transform)
                {
                    GameManager.instance.runSettings.remainingCollectablesList.Add(child.name);
                }
            }
            // Element 6 of the current room's entry is set to 1 before saving, so the saved run
            // records this room as defeated.
            if(GameManager.instance.runSettings.dungeonLevels != null)
            {
                //Change the room to user defeated
                GameManager.instance.runSettings.dungeonLevels[GameManager.instance.runSettings.currentRoom][6] = 1;
            }
            // Run settings are written before the general save, and both happen before any scene
            // load.
            GameManager.instance.runSettings.SaveRunSettings();
            GameManager.instance.saveLoad.Save();
            GameManager.instance.playerHealth.StopAllCoroutines();
            myAnim.SetBool("Arrow", false);
            StopCoroutine("ArrowDelay");
            // Moves the player's parent object, not the collider's own transform, onto the stairs.
            other.transform.parent.transform.position = transform.position;
            FindObjectOfType<PlayerAttack>().StopMovement(true);
            StopCoroutine("LoadDelay");
            // Stopping and restarting means a repeated trigger entry restarts the one-second timer
            // instead of running two loads.
            StartCoroutine("LoadDelay");
            GameManager.instance.twitch.chatIsSpawning = false;
            GameManager.instance.twitch.alreadyVotedForSpawn.Clear();
        }
    }
    /// <summary>
    /// After one second, resets the corrupted enemy count and chooses the next scene. Deeper
    /// relic-hunt stairs stay in GM_Traps; other stairs reset the hunt counters, strip temporary HP
    /// and branch on dungeon progression.
    /// </summary>
    IEnumerator LoadDelay()
    {
        yield return new WaitForSeconds(1f);
        GameManager.instance.corruptedEnemiesSpawnedThisRoom = 0;

        if (isRelicHuntDeeperStaircase)
        {
            GameManager.instance.currentRelicHuntRoom++;
            GameManager.instance.currentHuntRoomRarity++;
            FindObjectOfType<GM_Traps>().GoDeeper();
            GameManager.instance.LoadLevel("GM_Traps");
        }
        else
        {
            GameManager.instance.currentRelicHuntRoom = 0;
            GameManager.instance.currentHuntRoomRarity = 0;
            if (GameManager.instance.runSettings.playerTemporaryHP > 0)
            {
                // Passes the negative of the current temporary HP as the third argument, to cancel
                // all of it before leaving.
                GameManager.instance.playerHealth.HealthChange(0, 0, -GameManager.instance.runSettings.playerTemporaryHP);
            }
            // The branch runs when progression is exactly 1, or in GM_Boss4.
            if (GameManager.instance.GetDungeonProgression() == 1 || SceneManager.GetActiveScene().name == "GM_Boss4")
            {

                

                // Victory opens the end screen in GM_Boss4, in GM_Boss2 for exclusive builds, and
                // in any demo build. Otherwise the next treasure is flagged as boss treasure and a
                // destination is chosen.
                if (SceneManager.GetActiveScene().name == "GM_Boss4" || (SceneManager.GetActiveScene().name == "GM_Boss2" && GameManager.instance.isExclusiveBuild) || GameManager.instance.isDemoBuild)
                {
                    EndScreen endScreen = FindObjectOfType<EndScreen>();
                    GameManager.instance.isVictory = true;
                    endScreen.OpenEndScreen();
                }
                else
                {
                    GameManager.instance.nextTreasureIsBossTreasure = true;
                    
                    // The first match wins: nextLevelReady, then element 5 of the room array equal
                    // to 1, else LevelSelect.
                    if (GameManager.instance.runSettings.nextLevelReady)
                    {
                        GameManager.instance.LoadLevel("OutfitTreasureRoom");
                    }
                    else if (GameManager.instance.GetCurrentRoomArray()[5] == 1)
                    {
                        GameManager.instance.LoadLevel("TreasureRoom");
                    }
                    else
                    {
                        GameManager.instance.LoadLevel("LevelSelect");
                    }
                }

            }
            else
            {
                if (GameManager.instance.GetDungeonProgression() != 1)
                {
                    // Relic 178 pays its rounded value in currency type 1 on this kind of exit.
                    // Relic 179 pays only when room element 4 is 1.
                    if (GameManager.instance.runSettings.currentRelics.Contains(178))
                    {
                        GameManager.instance.currency.AddCurrency(Mathf.RoundToInt(GameManager.instance.GetRelicValue(178)), 1);
                        GameManager.instance.procketRelics.RelicProcked(178, 2);
                    }
                    if (GameManager.instance.GetCurrentRoomArray()[4] == 1 && GameManager.instance.runSettings.currentRelics.Contains(179))
                    {
                        GameManager.instance.currency.AddCurrency(Mathf.RoundToInt(GameManager.instance.GetRelicValue(179)), 1);
                        GameManager.instance.procketRelics.RelicProcked(179, 2);
                    }
                }


                // The first match wins: nextLevelReady, then element 5 equal to 1 (TreasureRoom),
                // 2 (MainMenu) or 3 (the gem path), else LevelSelect.
                if (GameManager.instance.runSettings.nextLevelReady)
                {
                    GameManager.instance.LoadLevel("OutfitTreasureRoom");
                }
                else if (GameManager.instance.GetCurrentRoomArray()[5] == 1)
                {
                    GameManager.instance.LoadLevel("TreasureRoom");
                }
                else if (GameManager.instance.GetCurrentRoomArray()[5] == 2)
                {
                    GameManager.instance.LoadLevel("MainMenu");
                }
                else if (GameManager.instance.GetCurrentRoomArray()[5] == 3)
                {
                    // gemEquipAvailable is consumed once: the first time it loads ChestScene and
                    // clears the flag; later visits set nextTreasureIsGem and go to
                    // OutfitTreasureRoom instead.
                    if (GameManager.instance.runSettings.gemEquipAvailable)
                    {
                        GameManager.instance.runSettings.gemEquipAvailable = false;
                        GameManager.instance.LoadLevel("ChestScene");
                    }
                    else
                    {
                        GameManager.instance.nextTreasureIsGem = true;
                        GameManager.instance.LoadLevel("OutfitTreasureRoom");
                    }
                }
                else
                {
                    GameManager.instance.LoadLevel("LevelSelect");
                }

            }
        }
    }



    /// <summary>
    /// Returns true when a telegraph sequence has started and the caller must not open the stairs
    /// yet. Boss scenes, GM_Traps and an active sequence return false before the counter is
    /// touched.
    /// </summary>
    bool ShouldItTelegraphBoss()
    {
        if (isTelegraphing || SceneManager.GetActiveScene().name == "GM_Boss1" || SceneManager.GetActiveScene().name == "GM_Boss2" ||
            SceneManager.GetActiveScene().name == "GM_Boss3" || SceneManager.GetActiveScene().name == "GM_Boss4" || SceneManager.GetActiveScene().name == "GM_Traps")
        {
            return false;
        }

        // Decremented on every call that gets past the scene check, whether or not a telegraph
        // follows.
        GameManager.instance.runSettings.bossCallForwardCounter--;
 
        // Triggers when the boss is not yet telegraphed and progression is at least 0.5, or when
        // relic 245 is owned and the counter has reached zero. Example: relic value 3 resets the
        // counter to 3, and three later room clears take it 3→2→1→0, which triggers again.
        if ((!GameManager.instance.runSettings.bossTelegraphed && GameManager.instance.GetDungeonProgression() >= .5f) 
            || (GameManager.instance.runSettings.bossCallForwardCounter <= 0 && GameManager.instance.runSettings.currentRelics.Contains(245)))
        {
            isTelegraphing = true;
            if (GameManager.instance.runSettings.currentRelics.Contains(245))
            {
                // The cast truncates the relic value toward zero.
                GameManager.instance.runSettings.bossCallForwardCounter = (int)GameManager.instance.GetRelicValue(245);
                GameManager.instance.procketRelics.RelicProcked(245, 2);
            }
            // levelNumber picks the sequence. Level 1 needs at least one dead enemy to raise; with
            // none it returns false so the room opens normally, though isTelegraphing stays true.
            switch (GameManager.instance.runSettings.levelNumber)
            {
                case 1:
                    
                    if (GameManager.instance.enemyListDead.Count > 0)
                    {
                        StartCoroutine(TelegraphBoss1());
                    }
                    else
                    {
                        return false;
                    }
                    break;
                case 2:
                    StartCoroutine(TelegraphBoss2());
                    break;
                case 3:
                    StartCoroutine(TelegraphBoss3());

                    break;
                case 4:
                    StartCoroutine(TelegraphBoss4());
                    break;
                default:
                    return true;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Waits two seconds, plays the sound, waits one more, then spawns a scarecrow zombie at each
    /// dead enemy's position and polls every frame until the zombie list is empty.
    /// </summary>
    IEnumerator TelegraphBoss1()
    {
        yield return new WaitForSeconds(2);
        audioSource.PlayOneShot(bossTelegraphSound1);
        yield return new WaitForSeconds(1);
        zombies = new List<GameObject>();
        for (int i = 0; i < GameManager.instance.enemyListDead.Count; i++)
        {
            GameObject zombie = Instantiate(scarecrowZombie, GameManager.instance.enemyListDead[i].transform.position, Quaternion.identity);
            zombies.Add(zombie);
        }
        while (zombies.Count > 0)
        {
            yield return new WaitForEndOfFrame();
        }
        GameManager.instance.runSettings.bossTelegraphed = true;
        RoomCleared();
    }

    IEnumerator TelegraphBoss2()
    {
        yield return new WaitForSeconds(2);
        audioSource.PlayOneShot(bossTelegraphSound2);
        yield return new WaitForSeconds(1);
        // Real time bounds the six-second window regardless of time scale. A strike lands every
        // 0.125 seconds, about 48 at normal time scale, at a random offset of up to 4 units on x
        // and y from a point half a unit below the player.
        float currentGameTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < currentGameTime + 6)
        {
            Vector3 randomPos = new Vector3(Random.Range(-4f, 4f), Random.Range(-4f, 4f), 0);
            Instantiate(orbitalStrikePrefab, GameManager.instance.playerAttack.transform.position + Vector3.down * .5f + randomPos, Quaternion.identity);
            yield return new WaitForSeconds(.125f);
        }
        GameManager.instance.runSettings.bossTelegraphed = true;
        RoomCleared();
    }

    IEnumerator TelegraphBoss3()
    {
        yield return new WaitForSeconds(2);
        audioSource.PlayOneShot(bossTelegraphSound3);
        yield return new WaitForSeconds(1);
        // Twelve sword strikes are spread 0.5 seconds apart at random walkable spots. Each burst
        // runs as its own coroutine, so RoomCleared can run about a second before the last burst
        // fires.
        int numOfProjectiles = 12;
        while(numOfProjectiles > 0)
        {
            StartCoroutine(SwordWithProjectiles(GameManager.instance.GetRandomWalkableBIG()));
            numOfProjectiles--;
            yield return new WaitForSeconds(.5f);
        }

        GameManager.instance.runSettings.bossTelegraphed = true;
        RoomCleared();
    }

    /// <summary>
    /// Drops a sword strike, then after one second fires 12 projectiles outward in an even ring,
    /// 0.25 units from the centre at speed 6.
    /// </summary>
    IEnumerator SwordWithProjectiles(Vector3 position)
    {
        Instantiate(swordStrike, position, Quaternion.identity);
        yield return new WaitForSeconds(1);

        int numberOfProjectiles = 12;
        // 360 / 12 gives 30 degrees between projectiles.
        float angleStep = 360f / numberOfProjectiles;
        for (int i = 0; i < numberOfProjectiles; ++i)
        {
            // Rotating right about the down axis keeps the vector in the XZ plane; z is then moved
            // into y for 2D. Example: i = 3 gives 90 degrees, turning (1,0,0) into (0,0,1) and
            // then into straight up, (0,1,0).
            Vector3 direction = Quaternion.AngleAxis(angleStep * i, Vector3.down) * Vector3.right;
            direction = new Vector3(direction.x, direction.z, 0).normalized;
            GameObject bullet = Instantiate(blueProjectile, position + direction * 0.25f, Quaternion.identity);
            bullet.GetComponent<Rigidbody2D>().velocity = direction * 6f;
        }
    }

    IEnumerator TelegraphBoss4()
    {
        yield return new WaitForSeconds(2);
        audioSource.PlayOneShot(bossTelegraphSound4);
        yield return new WaitForSeconds(1);

        List<PinballPillar> pillarList = new List<PinballPillar>();
        // Tries eight random walkable spots. Any spot within 0.1 units of an existing pillar is
        // dropped, so fewer than eight pillars may appear.
        for (int i = 0; i < 8; i++)
        {
            Vector3 position = GameManager.instance.GetRandomWalkableBIG();
            bool isTooClose = false;
            for(int j = 0; j < pillarList.Count; j++)
            {
                if(Vector3.Distance(pillarList[j].transform.position, position) < .1f)
                {
                    isTooClose = true;
                    break;
                }
            }

            if(!isTooClose)
            {
                PinballPillar pillar = Instantiate(pinBallPillarPrefab, position, Quaternion.identity);
                pillarList.Add(pillar);
            }          
        }
        // Pillars open one at a time, 0.1 seconds apart.
        for(int i = 0; i < pillarList.Count; i++)
        {
            pillarList[i].OpenPillar();
            yield return new WaitForSeconds(.1f);
        }
        yield return new WaitForSeconds(1);
        int prevNum = 0;
        int pillarIndex = 0;
        // Twelve activations each set ActionNum to 2 for 0.1 seconds, then back to 1 for 0.4. With
        // more than one pillar, a pick equal to the previous index is re-rolled; prevNum starts at
        // 0, so the first pick is never pillar 0 then.
        for (int i = 0; i < 12; i++)
        {
            do
            {
                pillarIndex = Random.Range(0, pillarList.Count);
            }while(prevNum == pillarIndex && pillarList.Count > 1);
            prevNum = pillarIndex;
            
            pillarList[pillarIndex].myAnim.SetInteger("ActionNum", 2);
            yield return new WaitForSeconds(.1f);
            pillarList[pillarIndex].myAnim.SetInteger("ActionNum", 1);
            yield return new WaitForSeconds(.4f);
        }

        yield return new WaitForSeconds(1.5f);
        // Every pillar closes before the boss is marked telegraphed and the stairs are allowed to
        // open.
        for(int i = 0; i < pillarList.Count; i++)
        {
            pillarList[i].ClosePillar();
        }
        GameManager.instance.runSettings.bossTelegraphed = true;
        RoomCleared();
    }
}
