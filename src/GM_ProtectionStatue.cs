/*
 * Runs a room where the player charges a statue by hitting it with player projectiles while
 * enemies keep spawning. Start sets the charge target and finds the UI animators. StartGame plays
 * the intro and starts the spawn loop. Each hit adds its damage to currentStatuePower and sets
 * barValueHolder, which Update eases the slider toward. When the charge reaches maxStatuePower,
 * roomCleared is set, which ends the spawn loop and clears the room through Stairs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GM_ProtectionStatue : MonoBehaviour
{
    Animator instructionsAnim;
    Animator controlsAnim;

    Animator myAnim;
    public float maxStatuePower;
    public float currentStatuePower;
    GameObject powerBar;
    public Slider powerBarHandle;
    float barValueHolder;
    AudioSource audioSource;
    public AudioClip newWaveSound;
    int numOfChilds;
    bool roomCleared;

  void Start()
  {
    // The charge target grows with the square roots of progression and level. For example,
    // progression 0 and level 1 give 300 × 1 × 1 = 300, and level 4 at the same progression gives
    // 600.
    maxStatuePower = 300 * Mathf.Sqrt(GameManager.instance.GetDungeonProgression() * 9 + 1) * Mathf.Sqrt(GameManager.instance.runSettings.levelNumber);
    myAnim = GetComponent<Animator>();
    audioSource = GetComponent<AudioSource>();
    powerBarHandle.maxValue = maxStatuePower;
    powerBarHandle.value = 0;
    // Remembers how many children the statue has at start, so HitInum can find the first child
    // added later at index numOfChilds.
    numOfChilds = transform.childCount;
    instructionsAnim = GameObject.Find("Instructions").GetComponent<Animator>();
    instructionsAnim.SetInteger("ActionNum", 1);
    controlsAnim = GameObject.Find("Controls").GetComponent<Animator>();
    
    powerBar = GameObject.Find("ProgressBar");
  }

  public void StartGame()
  {
    // Stopping by name before starting means a repeated StartGame call restarts the intro instead
    // of running it twice.
    StopCoroutine("StartGameInum");
    StartCoroutine("StartGameInum");
  }

  IEnumerator StartGameInum()
  {
    instructionsAnim.SetInteger("ActionNum", 2);
    audioSource.PlayOneShot(newWaveSound);
    yield return new WaitForSeconds(0.5f);
    
    controlsAnim.SetInteger("ActionNum", 1);
    GameManager.instance.SetTargetIndicator(transform.position, transform);
    powerBar.GetComponent<Animator>().SetInteger("ActionNum", 1);
    barValueHolder = 0;

    StopCoroutine("SpawnEnemies");
    StartCoroutine("SpawnEnemies");
  }

  void Update()
  {
    UpdateProgressBar();
  }

  void UpdateProgressBar()
  {
    if (barValueHolder != powerBarHandle.value)
    {
      // Moves the slider a fraction 6·deltaTime of the remaining gap each frame, about 10% per
      // frame at 60 fps, so it eases toward the new charge.
      powerBarHandle.value = Mathf.Lerp(powerBarHandle.value, barValueHolder, 6 * Time.deltaTime);
    }
  }

  Vector3 GetSpawnLocation()
  {
    Pathfinding.GridGraph gg = AstarPath.active.data.gridGraph;
    int randomI = UnityEngine.Random.Range(0, AstarPath.active.data.gridGraph.width - 1);
    int randomZ = UnityEngine.Random.Range(0, AstarPath.active.data.gridGraph.depth - 1);
    Pathfinding.GridNode node = gg.nodes[randomZ * gg.width + randomI];

    while (!node.Walkable)
    {
      randomI = UnityEngine.Random.Range(0, AstarPath.active.data.gridGraph.width - 1);
      randomZ = UnityEngine.Random.Range(0, AstarPath.active.data.gridGraph.depth - 1);

      node = gg.nodes[randomZ * gg.width + randomI];
    }

    return (Vector3)node.position;
  }

  IEnumerator SpawnEnemies()
  {
    yield return new WaitForSeconds(2);

    // roomCleared is checked only once per 6-second cycle, so a burst already started still
    // finishes after the statue is charged.
    while (!roomCleared)
    {
      StartCoroutine("SpawnInum");
      yield return new WaitForSeconds(6);
    }
  }

  IEnumerator SpawnInum()
  {
    for(int i = 0; i < 3; i++)
    {
      GameManager.instance.SpawnRandomEnemy(GetSpawnLocation());
      yield return new WaitForSeconds(0.1f);
    }
  }

  void OnTriggerEnter2D(Collider2D other)
  {
    if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged")) 
    {
      if (!roomCleared)
      {
        // The x component of ReturnDamage is used as the charge added by this hit, and charge is
        // clamped to the maximum once reached.
        currentStatuePower += other.GetComponent<PlayerDamage>().ReturnDamage(transform.position).x;
        StartCoroutine("HitInum");
        
        if (currentStatuePower >= (maxStatuePower))
        {
          roomCleared = true;
          currentStatuePower = maxStatuePower;
          // StatueCharged runs up to its first yield here and sets ActionNum to 2. Stopping
          // HitInum afterwards cancels its end-of-frame reset to 0, which would otherwise
          // overwrite that state.
          StopCoroutine("StatueCharged");
          StartCoroutine("StatueCharged");
          StopCoroutine("HitInum");
        }

        barValueHolder = currentStatuePower;
      }
    }
  }

  IEnumerator HitInum()
  {
    myAnim.SetInteger("ActionNum", 1);

    if(this.transform.childCount > numOfChilds)
    {
      // Pulses the first added child's animator on each hit, but only when a child has been added
      // since Start.
      transform.GetChild(numOfChilds).GetComponent<Animator>().SetInteger("ActionNum", 1);
    }

    yield return new WaitForEndOfFrame();
    myAnim.SetInteger("ActionNum", 0);
    
  }

  IEnumerator StatueCharged()
  {
    FindObjectOfType<Stairs>().RoomCleared();
    myAnim.SetInteger("ActionNum", 2);
    yield return new WaitForSeconds(0.4f);
  }
}
