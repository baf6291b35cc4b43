/*
 * Runs the pillar room and controls its timing. It spawns the floor pads, then cycles through a
 * 15-second countdown, an enemy wave at each unsealed pad with pillars locked, and a fight that
 * lasts until no enemies are alive, after which pillars unlock and the countdown restarts.
 * SealClosed counts sealed pads, and when all are sealed it clears the room through Stairs. It
 * also gives a fast-clear bonus if no wave was ever spawned.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PilarGM : MonoBehaviour
{
    public GameObject timerBar;
    public Slider timerBarHandle;
    public TextMeshProUGUI timerText;
    Animator timerAnim;
    float barValueHolder;
    int spawnCooldown = 15;
    [SerializeField]Animator controlsAnim;

    AudioSource audioSource;
    public AudioClip newWaveSound;

    public int pilarCount = 3;
    int sealsClosed;
    public bool hasSpawnedAtLeastOnce;

    public Sprite[] shapes;
    public Gradient[] gradients;
    public GameObject pilarFloorPrefab;
    PilarFloor[] pilars;

    public GameObject fastClearSign;
    bool fightingPhase;
    
  void Start()
  {
    SpawnPilars();
    audioSource = GetComponent<AudioSource>();
    timerBarHandle.maxValue = spawnCooldown;
    timerBarHandle.value = 0;
    barValueHolder = spawnCooldown;
    timerAnim = timerBar.GetComponent<Animator>();
    if(controlsAnim == null)
    {
      controlsAnim = GameObject.Find("Controls").GetComponent<Animator>();
    }
  }

  void Update()
  {
    // The empty-enemy check runs only while fighting, and the timer slider only eases between
    // fights.
    if(fightingPhase)
    {
      if(GameManager.instance.enemyListAlive.Count <= 0)
      {
        FightingPhaseEnd();
      }
    }
    else
    {
      UpdatetimerBar();
    }
  }

  void UpdatetimerBar()
  {
    if (barValueHolder != timerBarHandle.value)
    {
      timerBarHandle.value = Mathf.Lerp(timerBarHandle.value, barValueHolder, 6 * Time.deltaTime);
    }
  }
  
  public void StartGame()
  {
    StopCoroutine("StartGameInum");
    StartCoroutine("StartGameInum");
  }

  IEnumerator StartGameInum()
  {
    audioSource.PlayOneShot(newWaveSound);
    yield return new WaitForSeconds(0.5f);
    
    controlsAnim.SetInteger("ActionNum", 1);
    FindObjectOfType<PlayerAttack>().canMove = true;
    timerAnim.SetInteger("ActionNum", 1);
    barValueHolder = spawnCooldown;
    StopCoroutine("CountDown");
    StartCoroutine("CountDown");
  }

  void SpawnIndicators()
  {
    
  }

  IEnumerator CountDown()
  {
    if(sealsClosed >= pilarCount)
    {
      yield break;
    }

    // Each tick waits one second, pulses the timer animator for a single frame, and decrements, so
    // from 15 the wave starts after about 15 s.
    while(barValueHolder != 0)
    {
      yield return new WaitForSeconds(1);
      timerAnim.SetInteger("ActionNum", 2);
      yield return new WaitForEndOfFrame();
      timerAnim.SetInteger("ActionNum", 1);

      barValueHolder -= 1;
      timerText.text = barValueHolder.ToString();
    }

    StopCoroutine("SpawnEnemies");
    StartCoroutine("SpawnEnemies");
  }

  IEnumerator SpawnEnemies()
  {
    hasSpawnedAtLeastOnce = true;
    timerAnim.SetInteger("ActionNum", 3);
    StopCoroutine("CountDown");
    
    // The pads array was created with pilarCount entries, so both loops cover the same pads.
    for(int i = 0; i < pilarCount; i++)
    {
      pilars[i].pilar.LockMovement();
      pilars[i].DissableEmission();
    }

    for(int i = 0; i < pilars.Length; i++)
    {
      pilars[i].SpawnEnemies();
      yield return new WaitForSeconds(0.3f);
    }

    // This is set only after the last spawn wait, so Update cannot see an empty enemy list during
    // the staggered spawns. If every pad is sealed, no enemies spawn and the fight ends on the
    // next Update.
    fightingPhase = true;
    
  }

  void FightingPhaseEnd()
  {
    fightingPhase = false;
    timerAnim.SetInteger("ActionNum", 1);
    spawnCooldown = 15;
    timerText.text = "15";
    barValueHolder = spawnCooldown;
    StopCoroutine("CountDown");
    StartCoroutine("CountDown");

    for(int i = 0; i < pilarCount; i++)
    {
      pilars[i].pilar.UnlockMovement();
      pilars[i].EnableEmission();
    }
  }

  void SpawnPilars()
  {
    // The layout whose room entry at index 4 is 1 gets 5 pads instead of 3. shapes and gradients
    // need at least that many entries.
    if(GameManager.instance.GetCurrentRoomArray()[4] == 1)
    {
      pilarCount += 2;
    }

    pilars = new PilarFloor[pilarCount];
    for(int i = 0; i < pilarCount; i++)
    {
      GameObject floor = Instantiate(pilarFloorPrefab, GameManager.instance.GetRandomWalkableBIG(), Quaternion.identity);
      pilars[i] = floor.GetComponent<PilarFloor>();
      pilars[i].shapeSprite = shapes[i];
      pilars[i].myGradient = gradients[i];
      // Rescans the A* graph after each pad is placed.
      AstarPath.active.Scan();
    }
  }

  public void SealClosed(Vector3 position)
  {
    // Every seal drops experience at the pillar's position, and only the final seal triggers the
    // room-clear branch.
    GameManager.instance.playerLevelManager.SpawnExperience(position, false, false);
    sealsClosed++;

    if(sealsClosed >= pilarCount)
    {
      // Bonus for sealing every pad before the first wave. The achievement is unlocked only in the
      // five-pad layout.
      if(!hasSpawnedAtLeastOnce)
      {
        fastClearSign.SetActive(true);
        GameManager.instance.playerLevelManager.SpawnExperience(GameManager.instance.playerAttack.transform.position, false, true);
        GameManager.instance.currency.SpawnCoins(GameManager.instance.playerAttack.transform.position, Random.Range(5, 10));
        if(GameManager.instance.isSteamBuild && GameManager.instance.GetCurrentRoomArray()[4] == 1)
        {
          GameManager.instance.steamIntegration.UnlockAchievement("ACH_QuickClear");
        }
      }

      FindObjectOfType<Stairs>().RoomCleared();
      // Stops the countdown and any wave in progress, so no more enemies spawn after the clear.
      StopAllCoroutines();
      timerAnim.SetInteger("ActionNum", 3);
    }
  }
}
