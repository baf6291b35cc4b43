/*
 * An EnemyBase enemy that throws its pitchforks at the player and must walk over and pick them up
 * before it attacks again. Update starts ExecuteAttack when the armed enemy is in range.
 * StartAttack spawns the projectile and points pathfinding at it. SearchForWeapon waits, lets the
 * enemy walk until OnTriggerEnter2D sees the pickup, then ends the attack. isMidAttack stays true
 * for this whole cycle, so no new attack starts meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PitchforksEnemy : EnemyBase
{
    
    public AudioClip pickUpSound;

    public bool hasWeapon;
    public GameObject pitchForksPrefab;
    public Transform projectileSpawnPosition;
    public GameObject pitchforks;

    // Start is called before the first frame update
    void Start()
    {
        StartCall();
        StartCoroutine(StartDelay());

        myAnim.SetBool("HasWeapon", true);
    }

    // Update is called once per frame
    new void Update()
    {
        if(isAlive)
        {
            UpdateLocalScaleHealthSlider();
            if (aiPath.canMove)
            {
                Move();
                if (Vector3.Distance(transform.position, player.transform.position) < attackDistance && hasWeapon == true)
                {
                    if (!isMidAttack)
                    {
                        ExecuteAttack();
                    }
                }
            }
            else
            {
                body2D.velocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Begins the wind-up: pathfinding stops, the sprite faces the target as seen from the spawn
    /// point, and PreAttackFlash runs.
    /// </summary>
    void ExecuteAttack()
    {
        attackDirectionArrow.sprite = null;
        directionArrowCoroutine = StartCoroutine("DirectionArrowRotation");

        aiPath.canMove = false;
        aiPath.canSearch = false;
        isMidAttack = true;

        myAnim.SetInteger("ActionNum", 2);
        body2D.velocity = Vector3.zero;

        if ((target - projectileSpawnPosition.position).x < 0)
        {
            transform.localScale = new Vector3(-scaleSize, scaleSize, scaleSize);
        }
        else
        {
            transform.localScale = new Vector3(scaleSize, scaleSize, scaleSize);
        }

        StartCoroutine(PreAttackFlash());
        body2D.velocity = Vector3.zero;
    }

    void StartAttack()
    {
        body2D.velocity = Vector3.zero;

        Vector3 directionVector = target - transform.position;

        if (directionVector.x > 0)
        {
            LocalScale(true);
        }
        else
        {
            LocalScale(false);
        }

        // Thrown from the spawn point at 9 units per second, along the line from this enemy to
        // target.
        pitchforks = Instantiate(pitchForksPrefab, projectileSpawnPosition.position, Quaternion.identity);
        pitchforks.GetComponent<Rigidbody2D>().velocity = directionVector.normalized * 9f;

        // The enemy paths to the projectile's first child, and ContinueToExactDestination keeps it
        // from stopping short, so it can reach the pickup trigger.
        destinationSetter.target = pitchforks.transform.GetChild(0).transform;
        aiPath.whenCloseToDestination = Pathfinding.CloseToDestinationMode.ContinueToExactDestination;

        hasWeapon = false;
        myAnim.SetBool("HasWeapon", false);
        StartCoroutine(SearchForWeapon());
    }

    IEnumerator SearchForWeapon()
    {
        canBeStaggered = false;
        myAnim.SetInteger("ActionNum", 0);

        // The wait before walking is 0.5 to 2.5 seconds plus 3 × (1 − currentHP / maxHP), which
        // adds nothing at full health.
        float time = Random.Range(0.5f, 2.5f);
        time += 3 * (1 - currentHP / maxHP);
        yield return new WaitForSeconds(time);
        myAnim.SetInteger("ActionNum", 1);
        aiPath.canMove = true;
        aiPath.canSearch = true;

        // Polled each frame; the pickup in OnTriggerEnter2D sets hasWeapon and stops movement.
        while (!hasWeapon) { yield return null; }

        myAnim.SetInteger("ActionNum", 0);
        // Movement resumes only after a further 1 to 3 second pause, when the attack cycle ends
        // and staggering is allowed again.
        yield return new WaitForSeconds(Random.Range(1f, 3f));
        aiPath.canMove = true;
        aiPath.canSearch = true;
        isMidAttack = false;
        canBeStaggered = true;
    }

    void AttackMoveForward()
    {
        Vector3 moveDirection = target - projectileSpawnPosition.position;
        // Lunge speed is capped at 2: a target 5 units away gives speed 2, and one 1 unit away
        // gives speed 1.
        body2D.velocity = Vector3.ClampMagnitude(moveDirection, 2f);
    }

    void CancelAttackMoveForward()
    {
        body2D.velocity = Vector3.zero;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
        {
            if(isAlive)
            {
                lastDamagedBy = other.tag;
                PlayerDamage pDamage = other.GetComponent<PlayerDamage>();
                Vector2 damageInfo = pDamage.ReturnDamage(transform.position);
                // damageInfo.x is the damage, and a y of 1 is passed as the flag; the direction
                // runs from this enemy to the projectile's parent.
                Hit(damageInfo.x, (other.transform.parent.position - transform.position).normalized, pDamage.damageID, (damageInfo.y == 1));
            }
        }

        if (other.CompareTag("EnemyCollectable"))
        {
            // Only the pitchforks this enemy threw count as its weapon.
            if (other.transform.parent.gameObject == pitchforks.gameObject)
            {
                Destroy(pitchforks);
                hasWeapon = true;
                aiPath.canMove = false;
                aiPath.canSearch = false;
                myAnim.SetBool("HasWeapon", true);
                myAnim.SetInteger("ActionNum", 0);
                audioSource.PlayOneShot(pickUpSound);
                // Pathfinding returns to the player in Stop mode, undoing what StartAttack set.
                destinationSetter.target = player.transform;
                aiPath.whenCloseToDestination = Pathfinding.CloseToDestinationMode.Stop;
            }
        }
    }
}
