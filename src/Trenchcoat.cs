/*
 * Controls a ranged enemy that roams to random points and, near the player, stops and telegraphs
 * an attack. ShootBullets fires a ring of twelve bullets, and SpawnGoons adds two extra enemies.
 * FinishedAttack sends the enemy to a new random point and waits a health-scaled time before it
 * may attack again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Trenchcoat : EnemyBase
{
    public GameObject bulletPrefab;
    public GameObject randomPosition;
    public Transform[] bulletSpawnPositions;
    public Transform[] goonSpawnPositions;
    public GameObject goonPrefab;
    public SortingLayerControll layerControl;

    private void Start()
    {
        StartCall();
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
    void StartAttack()
    {
        aiPath.canMove = false;
        isMidAttack = true;
        myAnim.SetInteger("ActionNum", 2); //shootAnim
        body2D.velocity = Vector3.zero;
        target = player.transform.position;

        // Facing is decided by which side of the first spawn point the player is on.
        Vector3 dir = target - bulletSpawnPositions[0].position;
        LocalScale(dir.x > 0);

        StartCoroutine(PreAttackFlash());
    }
    void ShootBullets(int positionNum)
    {
        LocalScale(player.transform.position.x > transform.position.x);
        //player direction
        Vector3 dir = (transform.position - player.transform.position).normalized;
        // The angle of the vector from the player to this enemy. With the negation below, the i =
        // 0 bullet at randomSpot 0 heads straight at the player.
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

        //shoot 12bullets around
        int bulletsInArea = 12;
        // A random offset of 0 to 359 degrees rotates the whole ring; 360 / 12 leaves the bullets
        // 30 degrees apart.
        int randomSpot = Random.Range(0, 360);
        float rotationSpeed = 360 / bulletsInArea;

        for (int i = 0; i < bulletsInArea; i++)
        {
            float totalDir = (randomSpot + angle + (rotationSpeed * i)) * Mathf.Deg2Rad;
            Vector3 bulletDirection = -new Vector3(Mathf.Cos(totalDir), Mathf.Sin(totalDir), 0);     //calculate angle depenging on where player is.

            // Each bullet spawns 0.75 units above the pivot and 0.25 out along its own direction.
            GameObject bullet = Instantiate(bulletPrefab, transform.position + Vector3.up * 0.75f + (bulletDirection * 0.25f), Quaternion.identity);
            // The integer Random.Range gives speeds from 14 to 23.
            bullet.GetComponent<Rigidbody2D>().velocity = bulletDirection * Random.Range(14, 24);
        }
    }

    IEnumerator FinishedAttack()
    {
        myAnim.SetInteger("ActionNum", 0);
        body2D.velocity = Vector3.zero;

        randomPosition.transform.position = GameManager.instance.GetRandomWalkableSMALL();
        destinationSetter.target = randomPosition.transform;

        aiPath.canMove = true;
        aiPath.canSearch = true;

        float randomAttackTime = Random.Range(1.5f, 3.5f);
        // A health ratio of 0.5 adds 1.5 s; full health adds none.
        randomAttackTime += 3f * (1 - (currentHP / maxHP));
        yield return new WaitForSeconds(randomAttackTime);
        aiPath.canMove = true;
        isMidAttack = false;
        destinationSetter.target = player.transform;
    }

    void SpawnGoons()
    {
        for(int i = 0; i < 2; i++)
        {
            GameObject spawn = Instantiate(goonPrefab, goonSpawnPositions[i].position, Quaternion.identity);
            spawn.GetComponent<Animator>().SetInteger("ActionNum", -5);
        }

        // In the GM_EnemyCount scene, both counters grow by two so the goons count toward the
        // tally.
        if (SceneManager.GetActiveScene().name == "GM_EnemyCount")
        {
            GM_EnemyCount enemyCount = FindObjectOfType<GM_EnemyCount>();
            enemyCount.numberOfEnemies += 2;
            enemyCount.enemyCount += 2;
            enemyCount.UpdateNumbers();
        }

        layerControl.priorityNum = -20;
    }
}
