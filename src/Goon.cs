/*
 * Enemy that moves while its path allows and, within attackDistance of the player, stops to fire a
 * five-bullet fan at the player's position as taken when the attack began. The shoot animation's
 * event ends the attack through CustomHitFunction. FinishAttack then waits a second, lets the goon
 * move again with stop-at-destination mode during recovery, and finally clears isMidAttack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using UnityEngine.Events;

public class Goon : EnemyBase
{
    public Transform bulletSpawnPoint;
    public GameObject bulletPrefab;

    

    // Start is called before the first frame update
    void Start()
    {
        StartCall();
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

                if (Vector3.Distance(transform.position, player.transform.position) < attackDistance && isMidAttack == false)
                {
                    StartAttack();
                }
            }


        }
    }   

    private void StartAttack()
    {
        attackDirectionArrow.sprite = null;
        // Any running arrow rotation is stopped first, so only one runs at a time.
        if (directionArrowCoroutine != null)
        {
            StopCoroutine(directionArrowCoroutine);
        }
        directionArrowCoroutine = StartCoroutine("DirectionArrowRotation");


        isMidAttack = true;
        aiPath.canMove = false;
        aiPath.canSearch = false;
        myAnim.SetInteger("ActionNum", 2);
        body2D.velocity = Vector3.zero;

        target = player.transform.position;
        Vector3 direccccccc = target - transform.position;
        LocalScale(direccccccc.x > 0);

        StartCoroutine(PreAttackFlash());

    }

    public void ShootBullets()
    {
        // This vector points from the target toward the goon, so each bullet direction is negated
        // below to fly toward the target.
        Vector3 direction = (transform.position - target).normalized;
        float baseRotation = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        int numberOfBullets = 5;
        // Integer division gives 60 / 4 = 15 degree steps, for offsets of -30, -15, 0, 15 and 30
        // around the aim. numberOfBullets must stay at least 2.
        float angleStep = (60) / (numberOfBullets - 1);



        for (int i = 0; i < numberOfBullets; i++)
        {
            float angle = (-30 + baseRotation + angleStep * i) * Mathf.Deg2Rad;
            // Example: a target due right gives direction (-1, 0) and a base of 180 degrees. The
            // middle bullet's angle of 180 yields (-1, 0), negated to (1, 0).
            Vector3 bulletDirrrrrrrrr = -(new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0));

            // Spawned 0.25 units out along its path, moving at 26 units per second.
            GameObject bulletInstance = Instantiate(bulletPrefab, bulletSpawnPoint.position + bulletDirrrrrrrrr * .25f, Quaternion.identity);
            bulletInstance.GetComponent<Rigidbody2D>().velocity = bulletDirrrrrrrrr * 26;
        }
    }

    //Called in shoot animation as event
    public void CustomHitFunction()
    {
        if (isAlive)
        {
            StartCoroutine(FinishAttack());
        }
    }

    private IEnumerator FinishAttack()
    {
        myAnim.SetInteger("ActionNum", 0);
        body2D.velocity = new Vector3(0, 0, 0);
        yield return new WaitForSeconds(1f);

        aiPath.canMove = true;
        aiPath.canSearch = true;
        // Stop mode applies only during the recovery wait; exact-destination mode is restored
        // before attacks can resume.
        aiPath.whenCloseToDestination = CloseToDestinationMode.Stop;
        float recoveryTime = Random.Range(1f, 2f);
        recoveryTime += 3 * (1 - currentHP / maxHP);
        yield return new WaitForSeconds(recoveryTime);
        aiPath.whenCloseToDestination = CloseToDestinationMode.ContinueToExactDestination;

        isMidAttack = false;
    }
}
