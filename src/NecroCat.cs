/*
 * A companion that follows the player along A* paths, plays idle animations and, once a room is
 * finished, walks to a random walkable spot and digs up a reward. DigUp stops the Behaviour loop
 * by setting roomIsFinished. DigSomethingUp then walks, gives the reward and restarts Behaviour
 * with diggingFinished set. Every animation goes through the integer ActionNum parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class NecroCat : MonoBehaviour
{
    public AIPath aiPath;
    public AIDestinationSetter destinationSetter;
    public Animator myAnim;
    public bool roomIsFinished;
    private bool diggingFinished;
    public GameObject randomPosition;
    private string currentLevelName;
    private bool isMoving;

    /// <summary>
    /// Waits until the end of the first frame before reading GameManager. Movement stays off until
    /// Behaviour finds the player far enough away.
    /// </summary>
    private IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        destinationSetter.target = GameManager.instance.playerAttack.transform;
        currentLevelName = SceneManager.GetActiveScene().name;
        aiPath.canMove = false;
        aiPath.canSearch = false;

        if (currentLevelName == "GM_Traps")
        {
            transform.position = GameManager.instance.playerAttack.transform.position + new Vector3(-1, -1, 0);
        }
        else
        {
            transform.position = GameManager.instance.GetRandomWalkableSMALL();
        }
        StartCoroutine(Behaviour());
    }

    public void DigUp()
    {
        if (currentLevelName != "GM_Traps")
        {
            roomIsFinished = true;
            StartCoroutine(DigSomethingUp());
        }
    }

    private IEnumerator DigSomethingUp()
    {
        randomPosition = Instantiate(randomPosition, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
        // The cat walks until it is within 3 units of the marker, and this 0.5 end distance stays
        // in force after the dig.
        aiPath.endReachedDistance = 0.5f;
        destinationSetter.target = randomPosition.transform;
        isMoving = true;
        aiPath.canMove = true;
        aiPath.canSearch = true;
        while (Vector3.Distance(transform.position, destinationSetter.target.transform.position) > 3)
        {
            if (aiPath.velocity.magnitude > 1)
            {
                myAnim.SetInteger("ActionNum", 3);
            }
            else
            {
                myAnim.SetInteger("ActionNum", 4);
            }
            yield return new WaitForEndOfFrame();

        }

        float randomChange = Random.Range(0f, 1f);
        myAnim.SetInteger("ActionNum", 6);
        aiPath.canMove = false;
        aiPath.canSearch = false;
        yield return new WaitForSeconds(Random.Range(1f, 2f));

        // The roll is taken before the dig delay. Health drops when the roll exceeds healthChance:
        // an 8% chance normally, or 24% when health holder plus soul HP is exactly 1. Otherwise
        // the int Range(3, 5) gives 3 or 4 coins.
        float healthChance = 0.92f;
        if (GameManager.instance.runSettings.playerHealthHolder + GameManager.instance.runSettings.playerSoulHP == 1)
        {
            healthChance = 0.76f;
        }
        
        if (randomChange > healthChance)
        {
            GameManager.instance.GetComponent<PowerUpManager>().DropHealth(transform.position, false);
        }
        else 
        {
            int randomCoinAmount = Random.Range(3, 5);
            GameManager.instance.currency.SpawnCoins(transform.position, randomCoinAmount);
        }

        // From here on, diggingFinished keeps the restarted Behaviour loop's condition true.
        destinationSetter.target = GameManager.instance.playerAttack.transform;
        diggingFinished = true;
        StartCoroutine(Behaviour());
    }

    /// <summary>
    /// Setting roomIsFinished without diggingFinished makes this loop exit at its next condition
    /// check, which may come only after a pending yield has finished.
    /// </summary>
    private IEnumerator Behaviour()
    {
        while ((roomIsFinished == false || (roomIsFinished && diggingFinished)))
        {
            // Following begins beyond 4 units and, through isMoving, continues until within 2. So
            // at 3 units a walking cat keeps walking and a resting one stays put.
            if (Vector3.Distance(transform.position, destinationSetter.target.transform.position) > 4 || isMoving)
            {
                isMoving = true;
                aiPath.canMove = true;
                aiPath.canSearch = true;
                if (Vector3.Distance(transform.position, destinationSetter.target.transform.position) > 2
                    && aiPath.canMove == true)
                {
                    // ActionNum is 3 while speed exceeds 1 and 4 otherwise, rechecked every frame.
                    if (aiPath.velocity.magnitude > 1)
                    {
                        myAnim.SetInteger("ActionNum", 3);
                    }
                    else
                    {
                        myAnim.SetInteger("ActionNum", 4);
                    }
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                // On arrival it stops pathing, shows 5 for 0.2 s and 4 for 0.8 s, then checks the
                // distance again.
                isMoving = false;
                aiPath.canMove = false;
                aiPath.canSearch = false;
                myAnim.SetInteger("ActionNum", 5);
                yield return new WaitForSeconds(0.2f);
                myAnim.SetInteger("ActionNum", 4);
                yield return new WaitForSeconds(0.8f);
                continue;
            }
            
            // Idle near the target: 1 for one frame, 0 for 1–2 s, then a coin flip between 2 (half
            // the time with an extra second) and 1, then 0 for another 1–2 s.
            myAnim.SetInteger("ActionNum", 1);
            yield return new WaitForEndOfFrame();
            myAnim.SetInteger("ActionNum", 0);
            yield return new WaitForSeconds(Random.Range(1f, 2f));
            if (Random.Range(0f, 1f) > 0.5f)
            {
                myAnim.SetInteger("ActionNum", 2);
                if (Random.Range(0f, 1f) > 0.5f)
                {
                    yield return new WaitForSeconds(1f);
                }
            }
            else
            {
                myAnim.SetInteger("ActionNum", 1);
            }

            yield return new WaitForEndOfFrame();
            myAnim.SetInteger("ActionNum", 0);
            yield return new WaitForSeconds(Random.Range(1f, 2f));
        }
    }
}
