/*
 * An archer enemy that wanders toward a marker placed on a random walkable spot. When the player
 * comes within attack distance, it stops, faces the player and fires one arrow. StartAttack
 * freezes movement and locks a target point, and ExecuteAttackIEnum shoots at that stored point,
 * sends the enemy to a fresh random spot and waits before it may attack again. isMidAttack and
 * aiPath.canMove together gate Update, so a new attack cannot begin until that pause ends.
 */
using UnityEngine;

public class ArcherEnemy : EnemyBase
{
    public GameObject randomPosition;
    public GameObject arrowPrefab;
    public Transform arrowSpawnPosition;

    private void Start()
    {
        StartCall();
        // The prefab reference is replaced by its own spawned instance, and that one marker is
        // moved for every later retreat instead of being spawned again.
        randomPosition = Instantiate(randomPosition, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
        destinationSetter.target = randomPosition.transform;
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
                    StartAttack();
                }
            }
        }
    }

    private void StartAttack() 
    {
        attackDirectionArrow.sprite = null; //disable the indicator image
        directionArrowCoroutine = StartCoroutine("DirectionArrowRotation");
        aiPath.canMove = false;
        isMidAttack = true;
        myAnim.SetInteger("ActionNum", 2);
        body2D.velocity = Vector3.zero; //stop the enemy
        // The player position is captured once here, so the arrow later aims at this point and not
        // at where the player is when it fires.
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
    private System.Collections.IEnumerator ExecuteAttackIEnum() 
    {
        // Staggering stays blocked from the shot until the pause below has ended.
        canBeStaggered = false;
        Vector3 direction = (target - transform.position);

        if (direction.x < 0)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(1, 1, 1);
        }

        GameObject arrow = Instantiate(arrowPrefab, arrowSpawnPosition.position, Quaternion.identity);
        // The direction is normalised, so the arrow flies at 10 units per second whatever the
        // distance.
        arrow.GetComponent<Rigidbody2D>().velocity = direction.normalized * 10;

        yield return new WaitForSeconds(0.4f);
        myAnim.SetInteger("ActionNum", 1);
        body2D.velocity = Vector3.zero;
        aiPath.canMove = true;
        randomPosition.transform.position = GameManager.instance.GetRandomWalkableSMALL();
        destinationSetter.target = randomPosition.transform;
        float pause = Random.Range(1.5f, 3.5f);
        // The pause grows as health falls: the extra term adds 0 at full health and 3 seconds at
        // zero health, so the pause runs from 1.5 to 6.5 seconds in all.
        pause += 3f * (1f - currentHP / maxHP);
        yield return new WaitForSeconds(pause);
        aiPath.canMove = true;
        isMidAttack = false;
        // Only after the pause does the pathfinder target the player again, which ends the
        // retreat.
        destinationSetter.target = player.transform;
        canBeStaggered = true;
    }
}
