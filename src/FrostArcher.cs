/*
 * Ranged enemy that wanders between random walkable points. When the player comes within
 * attackDistance, it stops, faces the player and prepares to fire. StartAttack snapshots the
 * player's position into target, and the volley aims at that snapshot rather than at the live
 * position. ExecuteAttackIEnum fires the volley and sends the archer to a new random point. After
 * a recovery that grows as HP drops, it turns back toward the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class FrostArcher : EnemyBase
{
    public GameObject randomPosition;
    public GameObject arrowPrefab;
    public Transform arrowSpawnPosition;

    public AudioClip bowReleaseSound;

    public GameObject frostPillar;

    // Start is called before the first frame update
    void Start()
    {
        StartCall();
        // The prefab field is replaced with its spawned instance. That one marker is moved to new
        // points later instead of spawning more.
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

                if(Vector3.Distance(transform.position, player.transform.position) < attackDistance && isMidAttack == false)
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
        isMidAttack = true;
        myAnim.SetInteger("ActionNum", 2);
        body2D.velocity = Vector3.zero;

        // Fixed snapshot: the shots aim where the player stood when the attack began.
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
        // Restarting by name keeps two volleys from running at once.
        StopCoroutine("ShootIenum");
        StartCoroutine("ShootIenum");


        yield return new WaitForSeconds(0.6f);
        myAnim.SetInteger("ActionNum", 1);
        body2D.velocity = Vector3.zero;
        aiPath.canMove = true;

        randomPosition.transform.position = GameManager.instance.GetRandomWalkableSMALL();
        destinationSetter.target = randomPosition.transform;


        float recoveryTime = Random.Range(2.5f, 5f);
        // Adds up to 3 seconds as HP falls. At 25 of 100 HP the extra is 3 * 0.75 = 2.25 seconds,
        // for 4.75 to 7.25 seconds in total.
        recoveryTime += 3 * (1 - currentHP / maxHP);
        yield return new WaitForSeconds(recoveryTime);
        aiPath.canMove = true;

        isMidAttack = false;
        destinationSetter.target = player.transform;
        canBeStaggered = true;
    }

    private IEnumerator ShootIenum()
    {
        // Staggering stays blocked from the start of the volley until recovery ends in
        // ExecuteAttackIEnum.
        canBeStaggered = false;
        Vector3 dirrrrr = target - transform.position;
        if (dirrrrr.x < 0)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(1, 1, 1);
        }

        // Half the time this fires a fan of three arrows at -30, 0 and +30 degrees around the aim,
        // rotated about the z axis, with one bow sound. Otherwise it fires three straight arrows
        // 0.25 seconds apart, each with its own sound. All arrows fly at 10 units per second.
        if (Random.Range(0f, 1f) > .5f)
        {
            for (int i = -1; i < 2; i++)
            {
                Vector3 direction = Quaternion.AngleAxis(30 * i, Vector3.forward) * dirrrrr.normalized;
                GameObject arrowInstance = Instantiate(arrowPrefab, arrowSpawnPosition.position, Quaternion.identity);
                arrowInstance.GetComponent<Rigidbody2D>().velocity = direction * 10;
            }

            audioSource.pitch = Random.Range(0.9f, 1.1f);
            audioSource.PlayOneShot(bowReleaseSound);
        }
        else
        {
            for (int i = 0; i < 3; i++)
            {
                GameObject arrowInstance = Instantiate(arrowPrefab, arrowSpawnPosition.position, Quaternion.identity);
                arrowInstance.GetComponent<Rigidbody2D>().velocity = dirrrrr.normalized * 10;

                audioSource.pitch = Random.Range(0.9f, 1.1f);
                audioSource.PlayOneShot(bowReleaseSound);

                yield return new WaitForSeconds(0.25f);
            }
        }

    }

    private void SpawnFrostPillar()
    {
        // Placed at the point GetClosestSMALL gives for the archer's own position.
        Instantiate(frostPillar, GameManager.instance.GetClosestSMALL(transform.position), Quaternion.identity);
    }

    }
