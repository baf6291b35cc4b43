/*
 * Controls a melee zombie that waits 1.3 seconds after spawning before pathing toward the player,
 * then latches onto the player on contact. Coroutines are started by name so that the string-based
 * StopCoroutine in the trigger handler can cancel a running attack. isAlive gates both the latch
 * and death by player projectiles, and both the attack and death routines clear it, so triggers
 * make a zombie attack or die only once. Both endings decrement the linked boss's zombie count
 * and, outside the GM_Boss1 scene, remove the zombie from the Stairs list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using Pathfinding;

public class EnemyZombie : MonoBehaviour
{
    public Animator myAnim;
    public AIPath aiPath;
    public AIDestinationSetter destinationSetter;
    public Transform target;
    public Rigidbody2D body2D;
    public Boss1ScareCrow scareCrowBoss;
    private bool isAlive;


    #region Sound
    [Header("Sound")]
    public AudioClip spawnSound;
    public AudioClip gruntSound;
    public AudioClip biteSound;
    public AudioClip deathSound;
    public AudioClip smashSound;
    public AudioClip explodeSound;

    #endregion Sound

    // Start is called before the first frame update
    void Start()
    {
        // Pathing stays off until StartInum turns it back on after the spawn delay.
        aiPath.canMove = false;
        aiPath.enabled = false;

        // Gives each zombie a random z offset in [-0.1, 0.1]; the latch position uses the same
        // range.
        aiPath.zPosition = Random.Range(-0.1f, 0.1f);

        StartCoroutine("StartInum");
    }

    public void MakeBigger()
    {
    }

    private IEnumerator StartInum()
    {
        yield return new WaitForSeconds(1.3f);
        aiPath.canMove = true;
        aiPath.enabled = true;
        isAlive = true;
        target = GameManager.instance.playerAttack.transform;
        destinationSetter.target = target;
    }


    #region Sound

    /// <summary>
    /// The sound methods differ only in clip, fourth argument and integer; all pass the same 0.9
    /// and 1.1 pair and the zombie's position.
    /// </summary>
    public void PlaySpawnSound()
    {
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
    #endregion Sound


    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player") && isAlive)
        {
            // Latching is skipped while the player's isDamaged flag is set.
            if (other.GetComponent<PlayerHealth>().isDamaged == false)
            {
                // Scale is reset to one before parenting. The zombie is then placed 0.3125 units
                // left of the player and parented so it moves with them.
                transform.localScale = Vector3.one;
                transform.position = other.transform.position + new Vector3(-0.3125f,0, Random.Range(-0.1f,0.1f));
                transform.SetParent(other.gameObject.transform);
                // StopCoroutine by name only stops routines that were started by name, which is
                // why ExecuteAttack is started with a string.
                StopCoroutine("ExecuteAttack");
                StartCoroutine("ExecuteAttack");
            }
        }
        else if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
        {
            if (isAlive)
            {
                StartCoroutine("Death");
            }
        }
    }

    public void AddExplosionDamageID()
    {
    }

    public void DeathCall()
    {
        // Stopping every coroutine first keeps a pending StartInum from turning isAlive and
        // movement back on after death begins, and it cuts short any running attack.
        StopAllCoroutines();
        StartCoroutine("Death");
    }

    private IEnumerator Death()
    {
        myAnim.SetInteger("ActionNum", 4);
        // Clearing isAlive here keeps further projectile hits from starting Death again during the
        // one-second wait.
        isAlive = false;
        aiPath.canMove = false;
        aiPath.canSearch = false;

        yield return new WaitForSeconds(1);
        if (scareCrowBoss != null)
        {
            scareCrowBoss.zombieCount--;
        }

        if (SceneManager.GetActiveScene().name != "GM_Boss1")
        {
            FindObjectOfType<Stairs>().zombies.Remove(gameObject);
        }

        Destroy(gameObject);
    }


    private IEnumerator ExecuteAttack()
    {
        isAlive = false;
        aiPath.canMove = false;
        aiPath.enabled = false;
        // Physics is off while the zombie is parented to the player. It comes back on after the
        // 1.5 seconds of attack animation.
        body2D.simulated = false;
        body2D.velocity = Vector3.zero;
        body2D.isKinematic = true;
        myAnim.SetInteger("ActionNum", 2);

        yield return new WaitForSeconds(1f);
        myAnim.SetInteger("ActionNum", 3);
        yield return new WaitForSeconds(0.5f);
        body2D.simulated = true;

        // After unparenting, the collider is disabled and isAlive stays false, so this zombie
        // triggers nothing more; it is not destroyed here.
        transform.SetParent(null);

        GetComponent<Collider2D>().enabled = false;

        if (SceneManager.GetActiveScene().name != "GM_Boss1")
        {
            FindObjectOfType<Stairs>().zombies.Remove(gameObject);
        }

        if (scareCrowBoss != null)
        {
            scareCrowBoss.zombieCount--;
        }
    }


}
