/*
 * An enemy that chases the player and lunges at it. It can also be sent to an ice pillar, where it
 * consumes the pillar and becomes a charged, heavier and faster form. Update steers both modes
 * through the pathfinding fields. While goingToPillar is set, the enemy paths to the pillar and
 * starts ConsumePillar within 1.5 units. Otherwise it starts ExecuteAttack when the player is
 * within attackDistance. Both coroutines set isMidAttack before their first wait, and both are
 * started only while it is false, so they never overlap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class FrostWarrior : EnemyBase
{
    public IcePillarDetector icePillarDetector;
    public IceCrystal icePillar;
    public GameObject frostExplosion;
    public Material baseMaterial;
    public Material chargedMaterial;
    /// <summary>
    /// Set after a pillar is consumed. It is cleared and the base material restored once HP falls
    /// to 35% or less; with the charged 200 max HP, that happens at 70 HP.
    /// </summary>
    public bool enraged = false;

    public bool goingToPillar = false;

    void Start()
    {
        StartCall();
        StartCoroutine(StartDelay());
    }

    void Update()
    {
        if (isAlive)
        {
            UpdateLocalScaleHealthSlider();
            if(enraged && currentHP / maxHP <= 0.35f)
            {
                enraged = false;
                sprite.material = baseMaterial;
                materialBase = baseMaterial;
            }
            if (aiPath.canMove)
            {
                Move();

                if (goingToPillar)
                {
                    // If the pillar is gone before it is reached, the enemy goes back to chasing
                    // the player and stops at the player instead of going to the exact point.
                    if(icePillar == null)
                    {
                        destinationSetter.target = player.transform;
                        aiPath.whenCloseToDestination = CloseToDestinationMode.Stop;
                        goingToPillar = false;
                    }
                    else { if (Vector3.Distance(transform.position, icePillar.transform.position) < 1.5f) 
                    { 
                        if(isMidAttack == false) { StartCoroutine(ConsumePillar()); }
                        else { aiPath.canMove = false; aiPath.canSearch = false; myAnim.SetInteger("ActionNum", 0); }
                    } }
                } else { if (Vector3.Distance(transform.position, player.transform.position) < attackDistance && isMidAttack == false) { attackCoroutine = StartCoroutine(ExecuteAttack()); } }
            }
        }
    }

    /// <summary>
    /// Releases the claim that GoToPillar put on the pillar, if the pillar still exists.
    /// </summary>
    public void FreeUpPillar()
    {
        if(icePillar != null) { icePillar.isBeingEaten = false; }
    }

    /// <summary>
    /// Needs icePillar to be assigned. The pillar is marked as being eaten, and exact-destination
    /// mode lets the enemy reach the pillar instead of stopping short.
    /// </summary>
    public void GoToPillar()
    {
        icePillar.isBeingEaten = true;
        destinationSetter.target = icePillar.transform;
        aiPath.whenCloseToDestination = CloseToDestinationMode.ContinueToExactDestination;
        goingToPillar = true;
    }

    IEnumerator ConsumePillar()
    {
        // Snaps to half a unit left of the pillar before the eating animation starts.
        transform.position = icePillar.transform.position + Vector3.left * 0.5f;
        LocalScale(true);

        aiPath.canMove = false;
        aiPath.canSearch = false;
        isMidAttack = true;
        canBeStaggered = false;
        goingToPillar = false;

        body2D.velocity = Vector3.zero;

        myAnim.SetInteger("ActionNum", 5);

        // Waits each frame until the pillar's HP reaches zero; HitPillar is what deals damage to
        // the pillar.
        while (icePillar.HP > 0)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(0.5f);

        myAnim.SetInteger("ActionNum", 0);
        destinationSetter.target = player.transform;
        aiPath.whenCloseToDestination = CloseToDestinationMode.Stop;
        // The charged form is of the Heavy type, with 200 HP, a full bar and a max speed of 4.5.
        enemyType = EnemyType.Heavy;

        sprite.material = chargedMaterial;
        materialBase = chargedMaterial;

        maxHP = 200;
        slider.maxValue = maxHP;
        currentHP = 200f;
        HPBarColorChange(1f);
        UpdateHpBar(200f);
        aiPath.maxSpeed = 4.5f;

        isMidAttack = false;
        aiPath.canMove = true;
        aiPath.canSearch = true;
        enraged = true;
    }

    void HitPillar()
    {
        icePillar.DealDamage();
    }

    IEnumerator ExecuteAttack()
    {
        attackDirectionArrow.sprite = null;
        directionArrowCoroutine = StartCoroutine("DirectionArrowRotation");

        isMidAttack = true;
        aiPath.canMove = false;
        myAnim.SetInteger("ActionNum", 2);
        body2D.velocity = Vector3.zero;

        StartCoroutine(PreAttackFlash());
        yield return new WaitForSeconds(0.4f);
        // Multiplying by 500 and clamping to 10 makes the lunge speed 10 unless the target is
        // closer than 0.02 units. A target 2 units away gives a magnitude of 1000, which is
        // clamped to 10.
        Vector3 FinalTarget = (target - transform.position) * 500f;
        LocalScale(FinalTarget.x > 0 ? true : false);
        body2D.velocity = Vector3.ClampMagnitude(FinalTarget, 10f);

        yield return new WaitForSeconds(0.4f);
        myAnim.SetInteger("ActionNum", 0);
        body2D.velocity = Vector3.zero;

        yield return new WaitForSeconds(1f);

        aiPath.canMove = true;
        aiPath.whenCloseToDestination = CloseToDestinationMode.Stop;
        float cooldown = Random.Range(3.5f, 5.5f);
        // Lower HP lengthens the wait: at half HP, 1.5 s is added, giving 5 to 7 s.
        cooldown += (1 - (currentHP/maxHP)) * 3;
        yield return new WaitForSeconds(cooldown);

        // Exact-destination mode is set back only after the cooldown. Clearing isMidAttack then
        // lets Update start the next attack.
        aiPath.whenCloseToDestination = CloseToDestinationMode.ContinueToExactDestination;
        isMidAttack = false;
    }
}
