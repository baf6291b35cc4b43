/*
 * Spawns projectiles on a timer, grows each one in and then launches it along shootDirection.
 * Start mirrors the x direction by the object's scale. Unless this is a boss trap, Start also
 * begins the Shooting loop; boss traps wait for StartShooting. StopShooting ends the loop by name.
 * On each tick that firePatteren marks true, the loop starts a separate projectile coroutine, so
 * several projectiles can be growing at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FireballTrap : MonoBehaviour
{
    public float fireRate = 1f;
    public GameObject fireBall;
    public GameObject fireBall2;
    public float delay;
    public float projectileSpeed = 1f;
    public Vector3 shootDirection = Vector3.up;
    /// <summary>
    /// One entry per tick: true fires and false skips. Boss traps step through it forward and other
    /// traps step backward, wrapping at both ends.
    /// </summary>
    public bool[] firePatteren = new bool[] {true, true};
    public float soundVolume = 1f;
    public bool spacialAudio = true;
    public bool boss3TopTrap = false;

    private int currentPatterenPos = 0;
    public AudioClip shootSound;
    public bool isBossTrap;
    public float secondProjectileChance = 0f;
    public Animator myAnim;
    public int orientation = 0;

    void Start()
    {
        // A negative x scale flips the horizontal direction, so mirrored traps shoot the other
        // way.
        shootDirection = new Vector3(shootDirection.x * transform.localScale.x, shootDirection.y, shootDirection.z);
        if (!isBossTrap)
        {
            StartShooting();
        }
    }

    public void StartShooting()
    {
        // Started by name so that StopCoroutine("Shooting") in StopShooting can stop it.
        StartCoroutine("Shooting");
        if(myAnim != null)
        {
            // Sets ActionNum to 1 + orientation while shooting; StopShooting sets it back to 0.
            myAnim.SetInteger("ActionNum", 1 + orientation);
        }
    }

    public void StopShooting()
    {
        StopCoroutine("Shooting");
        if (myAnim != null)
        {
            myAnim.SetInteger("ActionNum", 0);
        }
    }

    IEnumerator Shooting(){
        yield return new WaitForSeconds(delay);
        // Every start resets to the first pattern entry.
        currentPatterenPos = 0;

        // The loop keeps running only while fireBall is assigned.
        while (fireBall != null) {
            if (firePatteren[currentPatterenPos])
            {
                // The spawn point is half a unit up, shifted horizontally by shootDirection.x,
                // which is divided by 2.25 for normal traps. For a direction of (1,0,0), that is
                // about 0.44 units right.
                Vector3 fireballSpawn = transform.position + Vector3.up * 0.5f + Vector3.right * shootDirection.x / (isBossTrap ? 1f : 2.25f);
                if (shootDirection.y > 0f) { fireballSpawn += Vector3.up * 0.5f; }
                if (boss3TopTrap) { fireballSpawn += Vector3.down * 1f; }
                StartCoroutine(ShootOneProjectile(fireballSpawn));
            }
            if (isBossTrap)
            {
                currentPatterenPos += 1;
                if(currentPatterenPos > firePatteren.Length - 1)
                {
                    currentPatterenPos = 0;
                }
            }
            else
            {
                // A normal trap with three entries uses the indexes 0, 2, 1, 0 and so on.
                currentPatterenPos -= 1;
                if(currentPatterenPos < 0)
                {
                    currentPatterenPos = firePatteren.Length - 1;
                }
            }
            
            yield return new WaitForSeconds(fireRate);
        }
        
    }

    IEnumerator ShootOneProjectile(Vector3 spawnPosition)
    {
        // fireBall2 is used only by boss traps, with probability secondProjectileChance.
        GameObject fireballObject = isBossTrap && Random.Range(0f, 1f) < secondProjectileChance ? fireBall2 : fireBall;
        GameObject fireball1 = Instantiate(fireballObject, spawnPosition, Quaternion.identity);
        Vector3 desiredScale = fireball1.transform.localScale;
        Quaternion rotation = Quaternion.LookRotation(shootDirection);
        // The projectile's z rotation is derived from the pitch of the look rotation, with 180
        // degrees added for leftward shots.
        if(shootDirection.x > 0)
        {
            fireball1.transform.eulerAngles = new Vector3(0f, 0f, 0f - rotation.eulerAngles.x);
        }
        else
        {
            fireball1.transform.eulerAngles = new Vector3(0f, 0f, rotation.eulerAngles.x + 180f);
        }
        fireball1.transform.localScale = Vector3.zero;
        // Grows the projectile from zero over half a second. The step 1/timer × deltaTime gets
        // larger as the timer runs down.
        float timer = 0.5f;
        while (timer > 0f)
        {
            fireball1.transform.localScale = Vector3.MoveTowards(fireball1.transform.localScale, desiredScale, 1f / timer * Time.deltaTime);
            timer -= Time.deltaTime;
            yield return null;
        }
        fireball1.transform.localScale = Vector3.one;
        // Velocity and sound are applied only after the grow-in ends. The prefab needs a
        // Rigidbody2D.
        fireball1.GetComponent<Rigidbody2D>().velocity = shootDirection * projectileSpeed;
        GameManager.instance.soundEffetcs.PlayAudio(shootSound, 0.9f, 1.1f, soundVolume, 13, spacialAudio, transform.position);
    }
}
