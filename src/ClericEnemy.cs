/*
 * A Unity enemy that wanders toward a randomly placed marker and, when its cooldown runs out,
 * either revives a random dead enemy with a particle beam or drops a burst of orbital strikes
 * around the player. Update counts the cooldown down and starts one of the two coroutines, storing
 * it in attackCoroutine so a later cast or CustomDeath can stop it. Both casts freeze movement and
 * set isMidAttack. Only FinishCast undoes that, and nothing in this class calls it.
 */
using UnityEngine;

public class ClericEnemy : EnemyBase
{
    public ParticleSystem reviveBeam;
    public ParticleSeek particleSeek;
    private float abilityCoolDown;
    public GameObject randomPosition;
    public GameObject orbitalStrike;
    public AudioClip reviveSound;
    /// <summary>
    /// Holds the current revive target. Update and CustomDeath use it to clear that target's
    /// isBeingRevived flag if the revive is cut short.
    /// </summary>
    EnemyBase enemy;

    private bool doneReviving = true;
    private int attackNumber;

    void Start()
    {
        // Integer Random.Range excludes its upper bound, so this is 0 or 1.
        attackNumber = Random.Range(0, 2);
        abilityCoolDown = Random.Range(1f, 4f);
        StartCall();
        // Replaces the prefab reference with the spawned instance. FinishCast later moves this
        // same object instead of spawning another.
        randomPosition = Instantiate(randomPosition, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
        destinationSetter.target = randomPosition.transform;
        StartCoroutine(StartDelay());
    }

    // Update is called once per frame
    void Update()
    {
        if (isAlive)
        {
            UpdateLocalScaleHealthSlider();
            if (aiPath.canMove)
            {
                Move();
                // The cooldown only ticks while the cleric can move, so time spent casting is not
                // counted.
                if (abilityCoolDown <= 0)
                {
                    // Any other case, including a roll of 0 with no dead enemies, runs the strike
                    // attack instead.
                    if (attackNumber == 0 && GameManager.instance.enemyListDead.Count > 0 && !isMidAttack)
                    {
                        if (attackCoroutine != null)
                        {
                            StopCoroutine(attackCoroutine);
                        }
                        attackCoroutine = StartCoroutine(ExecuteAttack());
                    }
                    else
                    {
                        if (attackCoroutine != null)
                        {
                            StopCoroutine(attackCoroutine);
                        }
                        attackCoroutine = StartCoroutine(ExecuteAttack2());
                    }
                    attackNumber = Random.Range(0, 2);
                }
                else
                {
                    abilityCoolDown -= Time.deltaTime;
                }
            }
        }

        // If the animator is disabled during a revive, this turns the beam off and frees the
        // target so it can be picked again.
        if (!myAnim.isActiveAndEnabled && enemy != null && enemy.isBeingRevived)
        {
            var emissionModule = reviveBeam.emission;
            emissionModule.enabled = false;
            enemy.isBeingRevived = false;
            doneReviving = true;
            abilityCoolDown = Random.Range(1.5f, 3f);
        }
    }

    private System.Collections.IEnumerator ExecuteAttack()
    {
        aiPath.canMove = false;
        isMidAttack = true;
        enemy = this;
        // Starting from this forces at least one pick. It rerolls every 0.25 s until it lands on a
        // dead enemy no one else is reviving, and it keeps waiting while the dead list is empty.
        while (enemy.isBeingRevived || enemy == this)
        {
            if (GameManager.instance.enemyListDead.Count > 0)
            {
                enemy = GameManager.instance.enemyListDead[Random.Range(0, GameManager.instance.enemyListDead.Count)];
            }
            else
            {
                enemy = this;
            }
            yield return new WaitForSeconds(0.25f);
        }

        enemy.isBeingRevived = true;
        doneReviving = false;
        float dx = transform.position.x - enemy.transform.position.x;
        bool lookRight = true;

        // Example: the cleric at x=3 and the target at x=5 give dx=-2, so it faces right.
        if (dx >= 0)
        {
            lookRight = false;
        }

        LocalScale(lookRight);

        myAnim.SetInteger("ActionNum", 2);

        body2D.velocity = Vector3.zero;
        var emissionModule = reviveBeam.emission;
        emissionModule.enabled = true;
        particleSeek.target = enemy.transform;

        yield return new WaitForSeconds(1f);

        // The cooldown is reset before the revive, so it is already counting when movement
        // resumes.
        abilityCoolDown = Random.Range(6f, 8f);
        enemy.Revive();
        doneReviving = true;
        emissionModule.enabled = false;

        yield return new WaitForSeconds(1f);

        audioSource.PlayOneShot(reviveSound);

        myAnim.SetInteger("ActionNum", 3);
        myAnim.SetInteger("ActionNum", 3);
    }

    private System.Collections.IEnumerator ExecuteAttack2()
    {
        aiPath.canMove = false;
        isMidAttack = true;
        float dx = transform.position.x - GameManager.instance.playerAttack.transform.position.x;

        bool lookRight = true;
        if (dx >= 0)
        {
            lookRight = false;
        }

        LocalScale(lookRight);

        myAnim.SetInteger("ActionNum", 2);

        body2D.velocity = Vector3.zero;

        yield return new WaitForSeconds(1f);

        abilityCoolDown = Random.Range(4.5f, 7.5f);
        abilityCoolDown += 3f * (1f - currentHP / maxHP);

        // This gives 4 or 5 strikes, 0.25 s apart. Each is offset up to 2 units in x and y from
        // half a unit below the player.
        int strikeCount = Random.Range(4, 6);
        for (int strikes = 0; strikes < strikeCount; strikes++)
        {
            Vector3 pos = new Vector3(Random.Range(-2f, 2f), Random.Range(-2f, 2f), 0);
            GameObject strike = Instantiate(orbitalStrike, GameManager.instance.playerAttack.transform.position + Vector3.down * 0.5f + pos, Quaternion.identity);
            yield return new WaitForSeconds(0.25f);
        }


        yield return new WaitForSeconds(1f);

        myAnim.SetInteger("ActionNum", 3);
    }

    public void FinishCast()
    {
        aiPath.canMove = true;
        destinationSetter.target.position = GameManager.instance.GetRandomWalkableSMALL();
        isMidAttack = false;
    }

    /// <summary>
    /// Stops any running cast, shows action 10 and releases the revive target so it is not left
    /// marked as being revived.
    /// </summary>
    public void CustomDeath()
    {
        if (attackCoroutine != null)
        {
            StopCoroutine(attackCoroutine);
        }
        myAnim.SetInteger("ActionNum", 10);
        var emissionModule = reviveBeam.emission;
        emissionModule.enabled = false;
        if(enemy != null)
        {
            enemy.isBeingRevived = false;
        }
        
        doneReviving = true;
    }
}
