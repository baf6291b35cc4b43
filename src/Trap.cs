/*
 * Spike trap driven by the Animator's ActionNum: 2 keeps it raised, and 1 fires it for one frame
 * before it returns to 0. Repeating traps fire on a timed loop over a firing pattern. Other traps
 * fire when a collider tagged PlayerGround enters their trigger, and with one relic they also pull
 * nearby enemies in. Start checks isRepeating to launch the loop, so it must be set before then;
 * clearing it later ends the loop after the current wait.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class Trap : MonoBehaviour
{
    private Animator myAnim;
    public bool isRepeating;
    public float startDelay;
    public float intervalTime;
    public bool alwaysUp;
    public AudioSource audioSource;
    public AudioClip spikePrepSound;
    /// <summary>
    /// Each slot is one interval tick: true fires and false waits silently, so the default fires on
    /// every tick.
    /// </summary>
    public bool[] firePatteren = new bool[] {true, true};
    private int currentPatterenPos;
    public PlayerDamage playerDamage;
    public Material playerMaterial;
    public SpriteRenderer sprite;
    public BoxCollider2D enemyDamage;

    // Start is called before the first frame update
    void Start()
    {
        myAnim = GetComponent<Animator>();
        if(alwaysUp)
        {
            myAnim.SetInteger("ActionNum", 2);
        }
        if (isRepeating)
        {
            StartCoroutine("Repeat");
        }

        if (playerDamage)
        {
            //MIRROR SHARD CURSE
            if (GameManager.instance.runSettings.currentRelics.Contains(114)) //Curse Relic
            {
                // Curse 114 applies unless relic 240 is held while the active scene is GM_Traps;
                // when it applies, the trap adds damage ID 1, uses the player material and
                // disables its enemyDamage collider.
                if (!GameManager.instance.runSettings.currentRelics.Contains(240) || SceneManager.GetActiveScene().name != "GM_Traps")
                {
                    playerDamage.damageID.Add(1);
                    sprite.material = playerMaterial;
                    enemyDamage.enabled = false;
                }
            }

            //HOOK CLAW
            if (GameManager.instance.runSettings.currentRelics.Contains(115)) //Relic Id
            {
                // Scaled once in Start by the value GameManager returns for relic 115.
                playerDamage.damage = playerDamage.damage * GameManager.instance.GetRelicValue(115);
            }

            //SPIRIT SHARD CURSE
            if (GameManager.instance.runSettings.currentRelics.Contains(116)) //Curse Relic
            {
                playerDamage.damageID.Add(7);
            }
        }
    }

    IEnumerator Repeat()
    {
        yield return new WaitForSeconds(startDelay);
        while(isRepeating)
        {
            // Example with pattern {true, false} and intervalTime 1: the trap fires at startDelay,
            // skips one second later, and fires again two seconds after the first shot.
            if(firePatteren[currentPatterenPos] == true)
            {
                myAnim.SetInteger("ActionNum", 1);

                // ActionNum 1 is held for one frame and then reset to 0, so it acts as a one-shot
                // pulse.
                yield return new WaitForEndOfFrame();
                myAnim.SetInteger("ActionNum", 0);
            }

            currentPatterenPos += 1;
            if(currentPatterenPos > firePatteren.Length-1)
            {
                currentPatterenPos = 0;
            }

            yield return new WaitForSeconds(intervalTime);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Repeating and always-up traps ignore the player stepping on them.
        if (other.CompareTag("PlayerGround") && isRepeating == false && alwaysUp == false)
        {
            StartCoroutine("TrapTriggered");
        }
    }

    IEnumerator TrapTriggered()
    {
        myAnim.SetInteger("ActionNum", 1);

        yield return new WaitForEndOfFrame();
        myAnim.SetInteger("ActionNum", 0);

        GameManager.instance.statCounter.StatChange(59, 1); //59 = spikes triggered

        if (GameManager.instance.runSettings.currentRelics.Contains(175)) //MAGNETIC RING
        {
            if (GameManager.instance.enemyListAlive.Count > 0)
            {
                List<GameObject> enemiesToPull = new List<GameObject>();
                for (int i = 0; i < GameManager.instance.enemyListAlive.Count; i++)
                {
                    // Enemies are picked once, within 3 units of the trap at trigger time, so
                    // enemies that arrive during the delay are not pulled.
                    if (Vector2.Distance(transform.position, GameManager.instance.enemyListAlive[i].transform.position) < 3)
                    {
                        enemiesToPull.Add(GameManager.instance.enemyListAlive[i].gameObject);
                    }
                }

                yield return new WaitForSeconds(0.5f);

                float duration = 0;
                while (duration < 0.25f)
                {
                    for (int i = 0; i < enemiesToPull.Count; i++)
                    {
                        // Each frame closes 10 × deltaTime of the remaining gap, about a sixth at
                        // 60 fps; over the roughly 15 frames in 0.25 s, an enemy ends about 93% of
                        // the way in.
                        enemiesToPull[i].transform.position = Vector3.Lerp(enemiesToPull[i].transform.position, transform.position, 10 * Time.deltaTime);
                    }
                    duration += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }

    public void TriggerSpikePrepSound()
    {
        // Only traps that wait for the player play the preparation sound.
        if (isRepeating == false)
        {
            GameManager.instance.soundEffetcs.PlayAudio(spikePrepSound, 1, 1, 1, 41, true, this.transform.position);
        }
    }
}
