/*
 * An EnemyBase subclass that walks toward the player, stops to attack when within attackDistance,
 * and then waits a cooldown that grows as its health falls. Its public methods reset the
 * animation, resume roaming, or spawn a ground-slam explosion. Enemies with type ID 6 also roam to
 * random walkable points, wait one extra second between attacks, and fire a ring of projectiles
 * with each explosion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class BlackSmithEnemy : EnemyBase
{
    public GameObject palyProjectile;
    public GameObject randomPosition;
    public GameObject groundSlamExplosion;

    void Start()
    {
        StartCall();
        StartCoroutine(StartDelay());
        
        if(enemyTypeID == 6)
        {
            // Replaces the prefab reference with a spawned marker, so later code moves this marker
            // instead of creating new ones.
            randomPosition = Instantiate(randomPosition, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
            destinationSetter.target = randomPosition.transform;
        }
        
    }

    void Update()
    {
        if (isAlive)
        {
            UpdateLocalScaleHealthSlider();

            if (aiPath.canMove)
            {
                Move();
                if (Vector3.Distance(transform.position, player.transform.position) < attackDistance && !isMidAttack)
                {
                    // ExecuteAttack sets isMidAttack at once, so this starts only one attack per
                    // cooldown.
                    attackCoroutine = StartCoroutine(ExecuteAttack());
                }
            }
        }
    }

    IEnumerator ExecuteAttack()
    {
        aiPath.canMove = false;
        aiPath.canSearch = false;

        isMidAttack = true;

        body2D.velocity = Vector3.zero;

        if (player.transform.position.x < transform.position.x)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(1, 1, 1);
        }

        myAnim.SetInteger("ActionNum", 4);

        yield return new WaitForSeconds(0.1f);
        StartCoroutine(PreAttackFlash());

        float randomCooldown = UnityEngine.Random.Range(3.15f, 5.5f);
        // Lower health lengthens the wait. At half health the base of 3.15 to 5.5 s gains 1.5 s;
        // at full health it gains nothing.
        randomCooldown += (1f - (currentHP / maxHP)) * 3f;

        if(enemyTypeID == 6)
        {
            randomCooldown += 1;
        }

        yield return new WaitForSeconds(randomCooldown);
        aiPath.canMove = true;
        aiPath.canSearch = true;
        isMidAttack = false;
        destinationSetter.target = player.transform;
    }

    public void CancelAttackAnimNumber()
    {
        myAnim.SetInteger("ActionNum", 0);
    }

    public void PaladinMoveAfterAttack()
    {
        myAnim.SetInteger("ActionNum", 0);
        aiPath.canMove = true;
        aiPath.canSearch = true;

        randomPosition.transform.position = GameManager.instance.GetRandomWalkableSMALL();
        destinationSetter.target = randomPosition.transform;
    }

    public void SpawnExplosion()
    {
        FindObjectOfType<CameraController>().ScreenShake(0.3f, 0.2f);
        // Placed one unit ahead in the facing direction, because localScale.x is either 1 or -1.
        Instantiate(groundSlamExplosion, transform.position + new Vector3(transform.localScale.x, 0f, 0f), Quaternion.identity);

        if(enemyTypeID == 6)
        {
            CircleFireballs(transform.position);
        }
    }

    public void CircleFireballs(Vector3 spawnPosition)
    {
        StartCoroutine(CircleFireballAttack(spawnPosition));
    }

    IEnumerator CircleFireballAttack(Vector3 spawnPosition)
    {
        int maxProjectiles = 13;

        // Higher health means fewer projectiles. Full health gives 13 - 5 = 8, half health gives
        // 13 - 3 = 10, and 10% health gives 12.
        int loweredAmount = Mathf.CeilToInt((currentHP / maxHP) * 5);
        maxProjectiles -= loweredAmount;
        int maxCicles = 1;

        FindObjectOfType<RipplePostProcessor>().RippleEffect(transform.position, 25, 0.85f);

        float plusAngle = 0f;
        
        for (int i = 0; i < maxCicles; i++)
        {
            for (int j = 0; j < maxProjectiles; j++)
            {
                // Integer division sets the spacing. Eight projectiles give 45 degrees apart, at
                // angles 45 through 360.
                float distributedAngle = (360 / maxProjectiles) * (j + 1);
                GameObject newProjectile =  Instantiate(palyProjectile, spawnPosition, Quaternion.identity);
                // Rotating the right vector about the down axis gives a direction in the x-z
                // plane. The next line moves z into y for 2D.
                Vector3 pos = Quaternion.AngleAxis(distributedAngle, Vector3.down) * Vector3.right;
                pos = new Vector3(pos.x, pos.z, 0);
                newProjectile.GetComponent<Rigidbody2D>().velocity = pos.normalized * 3f;
            }

            plusAngle += 360 / (maxProjectiles * 2);

            yield return new WaitForSeconds(0.1f);

            yield return new WaitForSeconds(0.3f);
        }
    }
}
