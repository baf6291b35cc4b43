/*
 * Enemy that wanders between random walkable points and drops one coin every 2 seconds, five
 * times. It then halts, waits 2 more seconds and removes itself, about 12 seconds in all.
 * SpawnMuchoCoins throws a fountain of 40 coins from coinSpawnPosition.
 */
using UnityEngine;
using System.Collections;

public class TreasureGoblin : EnemyBase
{
    public GameObject randomPosition;
    public GameObject coinSpawnPosition;
    // Start is called before the first frame update
    void Start()
    {
        Pooler.instance.SmallPuff(transform.position);
        StartCall();

        // The prefab reference is replaced by its scene instance, which the pathfinder then
        // follows as its target.
        randomPosition = Instantiate(randomPosition, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
        destinationSetter.target = randomPosition.transform;

        StartCoroutine(StartDelay());

        StartCoroutine(TreasureGoblinDuration());
    }

    // Update is called once per frame
    void Update()
    {
        if (isAlive == true)
        {
            UpdateLocalScaleHealthSlider();

            if (aiPath.canMove == true)
            {
                Move();
                // Moving the existing target object, rather than creating a new one, keeps
                // destinationSetter pointed at it.
                if (Vector3.Distance(transform.position, randomPosition.transform.position) < 1)
                {
                    randomPosition.transform.position = GameManager.instance.GetRandomWalkableSMALL();
                }
            }
        }
    }


    IEnumerator TreasureGoblinDuration()
    {
        for(int i = 0; i < 5; i++)
        {
            yield return new WaitForSeconds(2);
            GameManager.instance.currency.SpawnCoins(transform.position, 1);
        }

        // Pathing stops and velocity is zeroed so the goblin stands still through its final 2
        // seconds.
        aiPath.canMove = false;
        aiPath.canSearch = false;
        body2D.velocity = Vector3.zero;
        myAnim.SetInteger("ActionNum", 0);
        yield return new WaitForSeconds(2);
        Pooler.instance.SmallPuff(transform.position);

        GameManager.instance.enemyListAlive.Remove(this);
        Destroy(this.gameObject);
    }

    public void SpawnMuchoCoins()
    {
        GameManager.instance.currency.CoinFountain(coinSpawnPosition.transform.position, 40, 1);
    }
}
