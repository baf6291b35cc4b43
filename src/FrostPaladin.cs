/*
 * Enemy that wanders between random walkable points. Once the player is within attackDistance, it
 * stops, faces the player and throws one snowball. StartAttack freezes pathing and snapshots the
 * player's position. ExecuteAttackIEnum aims the throw at that snapshot and sends the paladin to a
 * new random point. After a recovery that lengthens as HP falls, it turns back toward the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class FrostPaladin : EnemyBase
{
    public GameObject randomPosition;
    public GameObject snowballPrefab;


    // Start is called before the first frame update
    void Start()
    {
        StartCall();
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

            if (aiPath.canMove == true)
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
        directionArrowCoroutine = StartCoroutine("DirectionArrowRotation");


        aiPath.canMove = false;
        aiPath.canSearch = false;
        isMidAttack = true;
        myAnim.SetInteger("ActionNum", 4);
        body2D.velocity = Vector3.zero;

        // Snapshot taken at attack start; the throw aims here even if the player has moved.
        target = player.transform.position;

        if ((target - transform.position).x < 0)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(1, 1, 1);
        }

        StartCoroutine(PreAttackFlash());
    }

    private IEnumerator ExecuteAttackIEnum()
    {

        Vector3 direccccccc = target - transform.position;
        if (direccccccc.x < 0)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(1, 1, 1);
        }


        GameObject snowballInstance = Instantiate(snowballPrefab, transform.position, Quaternion.identity);
        // Thrown from the paladin's own position at 6 units per second, and mirrored when thrown
        // leftward.
        snowballInstance.GetComponent<Rigidbody2D>().velocity = direccccccc.normalized * 6;

        if (direccccccc.x < 0)
        {
            snowballInstance.transform.localScale = new Vector3(-1, 1, 1);
        }


        yield return new WaitForSeconds(0.4f);
        myAnim.SetInteger("ActionNum", 1);
        body2D.velocity = new Vector3(0, 0, 0);
        aiPath.canMove = true;
        aiPath.canSearch = true;

        randomPosition.transform.position = GameManager.instance.GetRandomWalkableSMALL();
        destinationSetter.target = randomPosition.transform;


        float recoveryTime = Random.Range(1.5f, 3.5f);
        // The base is 1.5 to 3.5 seconds. Full HP adds nothing, and 20 of 100 HP adds 3 * 0.8 =
        // 2.4 seconds.
        recoveryTime += 3 * (1 - currentHP / maxHP);
        yield return new WaitForSeconds(recoveryTime);
        aiPath.canMove = true;
        aiPath.canSearch = true;
        isMidAttack = false;
        // isMidAttack is cleared only after recovery, so Update starts no new attack during the
        // wander.
        destinationSetter.target = player.transform;
    }

}
