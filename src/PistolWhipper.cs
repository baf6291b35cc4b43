/*
 * Controls an enemy that roams to random points and, when the player comes within attackDistance,
 * stops, telegraphs and fires a bullet at the spot the player held when the attack began.
 * FinishedAttack then idles it, teleports it to a random walkable spot and waits a health-scaled
 * time before it may attack again. CustomHitFunction restarts that sequence with a longer first
 * wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PistolWhipper : EnemyBase
{
    public GameObject randomPosition;
    public GameObject bulletPrefab;
    public Transform bulletSpawnPosition;

    void Start()
    {
        StartCall();
        player = GameManager.instance.playerAttack.gameObject;
        randomPosition = Instantiate(randomPosition, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
        destinationSetter.target = randomPosition.transform;
        StartCoroutine(StartDelay());
    }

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
    void StartAttack()
    {
        attackDirectionArrow.sprite = null;
        directionArrowCoroutine = StartCoroutine("DirectionArrowRotation");
        aiPath.canMove = false;
        isMidAttack = true;
        myAnim.SetInteger("ActionNum", 2); //shootAnim
        body2D.velocity = Vector3.zero;
        // The aim point is captured here, so ShootBullet fires at where the player stood when the
        // attack began.
        target = player.transform.position;

        Vector3 dir = target - bulletSpawnPosition.position;
        LocalScale(dir.x > 0);

        StartCoroutine(PreAttackFlash());
    }
    void ShootBullet()
    {
        Vector3 dir = target - bulletSpawnPosition.position;
        LocalScale(dir.x > 0);
        GameObject spawn = Instantiate(bulletPrefab, bulletSpawnPosition.position, Quaternion.identity);
        // Speed 8 along the captured direction; the bullet is also handed the player object.
        spawn.GetComponent<Rigidbody2D>().velocity = dir.normalized * 8;
        spawn.GetComponent<BulletDungeon4>().target = player;
    }

    public void CustomHitFunction()
    {
        StopCoroutine("FinishedAttack");
        // A hit lengthens the first wait to 1 s for this run only; FinishedAttack drops it back to
        // 0.25 s after using it.
        delay = 1;
        StartCoroutine("FinishedAttack");
    }

    IEnumerator FinishedAttack()
    {
        myAnim.SetInteger("ActionNum", 0);
        body2D.velocity = Vector3.zero;
        canBeStaggered = false;
        yield return new WaitForSeconds(delay);
        if(delay > 0.25f)
        {
            delay = 0.25f;
        }
        myAnim.SetInteger("ActionNum", 3);
        yield return new WaitForSeconds(2f);
        // Stagger becomes possible again here and stays so after this sequence.
        canBeStaggered = true;

        transform.position = GameManager.instance.GetRandomWalkableSMALL();
        myAnim.SetInteger("ActionNum", 0);
        yield return new WaitForSeconds(1.5f);



        randomPosition.transform.position = GameManager.instance.GetRandomWalkableSMALL();
        destinationSetter.target = randomPosition.transform;
        yield return new WaitForSeconds(1);

        aiPath.canMove = true;
        aiPath.canSearch = true;

        float randomAttackTime = Random.Range(0.5f, 1.5f);
        // A pause of 0.5 to 1.5 s plus up to 1 s for missing health; a health ratio of 0.5 adds
        // 0.5 s.
        randomAttackTime += 1f * (1 - (currentHP / maxHP));
        yield return new WaitForSeconds(randomAttackTime);
        aiPath.canMove = true;
        isMidAttack = false;
        destinationSetter.target = player.transform;
    }

    public void DeathCustom()
    {
        // Stops FinishedAttack along with every other coroutine, so nothing re-enables movement
        // after death.
        StopAllCoroutines();
    }
    float delay = 0.25f;
}
