/*
 * Caster that wanders between random walkable points and stops to cast ice pillars when its
 * cooldown runs out. Update counts the cooldown down only while the mage can move, so time spent
 * casting doesn't count. ExecuteAttack only freezes the mage and starts the cast animation.
 * SpawnPillars sets the next cooldown and starts the ring coroutine, and FinishCast resumes
 * movement and clears isMidAttack. SpawnPillars has to run before FinishCast; otherwise the
 * cooldown is still at or below zero and the next Update casts again at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class FrostMage : EnemyBase
{
    private float abilityCoolDown;
    public GameObject randomPosition;
    public GameObject icePillar;

    // Start is called before the first frame update
    void Start()
    {
        // The first cast comes after 1 to 4 seconds of movement.
        abilityCoolDown = Random.Range(1f, 4f);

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


            if (aiPath.canMove)
            {
                Move();

                if (abilityCoolDown <= 0 && isMidAttack == false)
                {

                    ExecuteAttack();
                }
                else
                {
                    abilityCoolDown -= Time.deltaTime;
                }

            }
        }
    }

    private void ExecuteAttack()
    {
        aiPath.canMove = false;
        aiPath.canSearch = false;
        isMidAttack = true;
        myAnim.SetInteger("ActionNum", 2);
        body2D.velocity = Vector3.zero;
    }

    private void SpawnPillars()
    {
        abilityCoolDown = Random.Range(4.5f, 7.5f);
        // Lower HP lengthens the wait: at half HP 1.5 seconds are added, for 6 to 9 seconds.
        abilityCoolDown += 3 * (1 - currentHP / maxHP);


        if (Random.Range(0f, 1f) > .5f)
        {
            StartCoroutine(SpawnPillarsIenum());
        }
        else
        {
            StartCoroutine(SpawnPillarsIenum());
        }
    }

    private IEnumerator SpawnPillarsIenum()
    {
        // The ring is centered on the point GetClosestSMALL gives for the player's attack
        // transform, not on the mage.
        Vector3 spawnPosition = GameManager.instance.GetClosestSMALL(GameManager.instance.playerAttack.transform.position);

        float radius = Random.Range(2.5f, 4.5f);
        // Places about 0.9 pillars per unit of circumference. Radius 3 gives 3 * 2π * 0.9 ≈ 16.96,
        // rounded to 17 pillars, about 21 degrees apart.
        int numberOfPillars = Mathf.RoundToInt(radius * Mathf.PI * 2 * .9f);

        // Recalculate path graph. That's if there are previous pillars, they become obstacles
        AstarPath.active.Scan();

        for (int i = 0; i < numberOfPillars; i++)
        {
            float angle = i * Mathf.PI * 2f / numberOfPillars;

            Vector3 newPos = new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0);

            newPos += spawnPosition;
            // Rounding to whole coordinates and adding 0.5 puts each pillar at the center of a
            // unit cell.
            newPos = Vector3Int.RoundToInt(newPos) + new Vector3(.5f, .5f,0);

            // About 30% of positions are skipped, which leaves gaps in the ring. Skipped and
            // placed positions each wait a frame, while unwalkable ones go on at once.
            if (Random.Range(0f, 1f) > .7f)
            {
                yield return new WaitForEndOfFrame();
                continue;
            }

            if (GameManager.instance.IsItWalkableNoScan(newPos) == true)
            {
                Instantiate(icePillar, newPos, Quaternion.identity);
                yield return new WaitForEndOfFrame();
            }

        }
    }

    private IEnumerator SpawnPillarsIenum2()
    {
        Vector3 spawnPosition = GameManager.instance.GetClosestSMALL(transform.position);

        bool dir1 = true;
        bool dir2 = true;

        int counter = 1;

        int ix, iy;

        // Picks a horizontal or vertical line with even odds.
        if (Random.Range(0f, 1f) > .5)
        {
            ix = 1;
            iy = 0;
        }
        else
        {
            ix = 0;
            iy = 1;
        }

        // Scan makes it so that existing pillars become obstacles in the A* graph.
        AstarPath.active.Scan();

        // Grows the line one unit per 0.1 seconds in both directions. Each side stops at its first
        // unwalkable point, and the loop ends once both have. The center point gets no pillar,
        // since counter starts at 1.
        while (dir1 || dir2)
        {
            if (dir1)
            {
                Vector3 next = spawnPosition + new Vector3(counter * ix, counter * iy, 0);
                if (GameManager.instance.IsItWalkableNoScan(next))
                {
                    Instantiate(icePillar, GameManager.instance.GetClosestSMALL(next), Quaternion.identity);
                }
                else
                {
                    dir1 = false;
                }
            }
            if (dir2)
            {
                Vector3 next = spawnPosition + new Vector3(counter * -ix, counter * -iy, 0);
                if (GameManager.instance.IsItWalkableNoScan(next))
                {
                    Instantiate(icePillar, GameManager.instance.GetClosestSMALL(next), Quaternion.identity);
                }
                else
                {
                    dir2 = false;
                }
            }
            counter++;

            yield return new WaitForSeconds(0.1f);

        }

    }

    public void FinishCast()
    {
        myAnim.SetInteger("ActionNum", 0);
        aiPath.canMove = true;
        aiPath.canSearch = true;
        // Moves whatever transform the destination setter targets. After Start that is the spawned
        // marker, so the mage walks to a fresh random point.
        destinationSetter.target.position = GameManager.instance.GetRandomWalkableSMALL();

        isMidAttack = false;
    }

}
