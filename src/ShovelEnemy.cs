/*
 * Controls a melee enemy that closes in and, within attackDistance, performs a telegraphed lunge,
 * or two in a row when isCursader is set. Each lunge waits 0.4 s, drives the body toward the
 * target field at 10 units per second for 0.4 s, then stops. Afterwards the enemy moves again
 * under the Stop close-to-destination mode until the cooldown ends. Only then is isMidAttack
 * cleared for the next attack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class ShovelEnemy : EnemyBase
{
    public bool isCursader;

    private void Start()
    {
        StartCall();
        StartCoroutine(StartDelay());
    }
    private void Update()
    {
        if (isAlive)
        {
            UpdateLocalScaleHealthSlider();
            if (aiPath.canMove)
            {
                Move();
                if (Vector3.Distance(transform.position, player.transform.position) < attackDistance && isMidAttack == false)
                {
                    if(isCursader == true)
                    {
                        attackCoroutine = StartCoroutine(ExecuteAttackCrusader());
                    }
                    else
                    {
                        attackCoroutine = StartCoroutine(ExecuteAttack());
                    }
                }
            }

        }
    }
    private IEnumerator ExecuteAttack()
    {
        attackDirectionArrow.sprite = null;
        directionArrowCoroutine = StartCoroutine("DirectionArrowRotation");
        isMidAttack = true;
        aiPath.canMove = false;
        aiPath.canSearch = false;
        myAnim.SetInteger("ActionNum", 2); //swingAnim
        body2D.velocity = Vector3.zero;


        StartCoroutine(PreAttackFlash()); //yellow color, anim, flash

        yield return new WaitForSeconds(0.4f);
        // Scaling by 500 and then clamping to 10 gives a full-speed lunge unless the target is
        // under 0.02 units away; a target 1 unit away gives 500, clamped to 10.
        Vector3 dir = (target - transform.position) * 500;
        // Equivalent to passing dir.x > 0.
        LocalScale((dir.x > 0 ? 1 : 0) != 0);
        body2D.velocity = Vector3.ClampMagnitude(dir, 10f);

        yield return new WaitForSeconds(0.4f);
        myAnim.SetInteger("ActionNum", 0);
        body2D.velocity = Vector3.zero;
        yield return new WaitForSeconds(1f);
        aiPath.canMove = true;
        aiPath.canSearch = true;
        // With Stop, the pathfinder halts once within its end-reached distance, so during the
        // cooldown the enemy hangs back instead of walking to the exact destination.
        aiPath.whenCloseToDestination = CloseToDestinationMode.Stop;
        float randomAttackTime = Random.Range(3.5f, 5.5f);
        // A cooldown of 3.5 to 5.5 s plus up to 3 s for missing health; a health ratio of 0.5 adds
        // 1.5 s.
        randomAttackTime += 3f * (1 - (currentHP / maxHP));
        yield return new WaitForSeconds(randomAttackTime);
        aiPath.whenCloseToDestination = CloseToDestinationMode.ContinueToExactDestination;
        isMidAttack = false;
    }
    private IEnumerator ExecuteAttackCrusader()
    {
        attackDirectionArrow.sprite = null;
        directionArrowCoroutine = StartCoroutine("DirectionArrowRotation");
        isMidAttack = true;
        aiPath.canMove = false;
        aiPath.canSearch = false;
        myAnim.SetInteger("ActionNum", 2); //swingAnim
        body2D.velocity = Vector3.zero;


        StartCoroutine(PreAttackFlash()); //yellow color, anim, flash

        yield return new WaitForSeconds(0.4f);
        Vector3 dir = (target - transform.position) * 500;
        LocalScale((dir.x > 0 ? 1 : 0) != 0);
        body2D.velocity = Vector3.ClampMagnitude(dir, 10f);

        yield return new WaitForSeconds(0.4f);
        myAnim.SetInteger("ActionNum", 0);
        body2D.velocity = Vector3.zero;

        // A second telegraphed lunge follows 0.2 s after the first stops, with its direction
        // recomputed from the current position.
        yield return new WaitForSeconds(0.2f);
        attackDirectionArrow.sprite = null;
        directionArrowCoroutine = StartCoroutine("DirectionArrowRotation");
        myAnim.SetInteger("ActionNum", 2); //swingAnim

        StartCoroutine(PreAttackFlash()); //yellow color, anim, flash

        yield return new WaitForSeconds(0.4f);
        dir = (target - transform.position) * 500;
        LocalScale((dir.x > 0 ? 1 : 0) != 0);
        body2D.velocity = Vector3.ClampMagnitude(dir, 10f);

        yield return new WaitForSeconds(0.4f);
        myAnim.SetInteger("ActionNum", 0);
        body2D.velocity = Vector3.zero;

        yield return new WaitForSeconds(1f);
        aiPath.canMove = true;
        aiPath.canSearch = true;
        aiPath.whenCloseToDestination = CloseToDestinationMode.Stop;
        // The crusader cooldown is a flat 4 to 6 s with no health scaling.
        float randomAttackTime = Random.Range(4f, 6f);
        yield return new WaitForSeconds(randomAttackTime);
        aiPath.whenCloseToDestination = CloseToDestinationMode.ContinueToExactDestination;
        isMidAttack = false;
    }
}
