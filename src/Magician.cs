/*
 * Runs a ranged enemy that wanders between random walkable points. When its ability cooldown
 * expires, it hides, teleports and spawns four hats. It waits until six seconds pass or the hat
 * list empties through HatDestroyed, then shoots for three seconds plus one per surviving hat.
 * CustomHitFunction cuts the hat phase short and restarts wandering. ShootCard and FinishAttack
 * sit under the animation events region: the first fires cards and the second resets movement and
 * the cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Magician : EnemyBase
{
    float abilityCoolDown;
    public GameObject randomPosition;
    public GameObject cardPrefab;
    public GameObject hatPrefab;
    public GameObject cardSpawnPosition;

    List<MagicianHat> hatObjects;

    private void Start()
    {
        abilityCoolDown = Random.Range(1f, 3f);
        canBeStaggered = false;
        hatObjects = new List<MagicianHat>();
        StartCall();
        // The prefab field is replaced by a spawned marker that serves as the pathfinding target
        // and is moved to new points later.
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
                // The cooldown only counts down while the enemy can move, so it pauses during
                // attacks and the start delay.
                if (abilityCoolDown <= 0 && isMidAttack == false)
                {
                    attackCoroutine = StartCoroutine(MagicianHideAttack());
                }
                else
                {
                    abilityCoolDown -= Time.deltaTime;
                }
            }

        }
    }

    IEnumerator MagicianHideAttack()
    {
        aiPath.canMove = false;
        aiPath.canSearch = false;
        isMidAttack = true;
        myAnim.SetInteger("ActionNum", 3); //hideAnim
        body2D.velocity = Vector3.zero;
        yield return new WaitForSeconds(3f);
        // The enemy can be staggered only during the hat phase.
        canBeStaggered = true;

        transform.position = GameManager.instance.GetRandomWalkableSMALL();
        myAnim.SetInteger("ActionNum", 4); //emerge
        // A fresh list each time, so hats from earlier attacks are no longer tracked.
        hatObjects = new List<MagicianHat>();

        int numberOfHats = 4;
        for (int i = 0; i < numberOfHats; i++)
        {
            GameObject spawn = Instantiate(hatPrefab, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
            spawn.GetComponent<MagicianHat>().magician = this;
            hatObjects.Add(spawn.GetComponent<MagicianHat>());
        }

        float counter = 6;
        // A per-frame loop rather than a single wait, so the phase ends as soon as every hat is
        // gone.
        while(counter > 0 && hatObjects.Count > 0)
        {
            counter -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        // With 2 hats left this gives 5 s of shooting; with all hats destroyed it gives 3 s.
        float totalShootingTime = 3f + hatObjects.Count;
        HideHats();
        canBeStaggered = false;
        myAnim.SetInteger("ActionNum", 0);

        //aim arrow
        yield return new WaitForSeconds(1);
        attackDirectionArrow.sprite = null;
        directionArrowCoroutine = StartCoroutine("DirectionArrowRotation");
        myAnim.SetInteger("ActionNum", 2); //shootAnim
        yield return new WaitForSeconds(totalShootingTime);

        // isMidAttack stays true past this point; FinishAttack is what clears it and restores
        // movement.
        myAnim.SetInteger("ActionNum", 0);
    }

    public void HatDestroyed(MagicianHat associatedScript)
    {
        hatObjects.Remove(associatedScript);
    }

    public void CustomHitFunction()
    {
        // Acts only while hats are still tracked, that is, when hit during the hat phase, and then
        // ends the phase early.
        if(hatObjects.Count > 0)
        {
            HideHats();
            isMidAttack = false;
            canBeStaggered = false;
            aiPath.canMove = true;
            aiPath.canSearch = true;

            abilityCoolDown = Random.Range(1.5f, 3.5f);
            // Extra cooldown grows with missing health: a health ratio of 0.5 adds 1.5 s, and full
            // health adds none.
            abilityCoolDown += 3f * (1 - (currentHP / maxHP));
            // Moves the target marker to the current spot so the enemy holds position instead of
            // heading to an old destination.
            destinationSetter.target.position = transform.position;
        }
    }

    public void HideHats()
    {
        for(int i = 0; i <hatObjects.Count; i++)
        {
            StartCoroutine(hatObjects[i].Death());
        }
    }

    #region Animation Events

    void ExecuteAttack()
    {
        aiPath.canMove = false;
        aiPath.canSearch = false;
        isMidAttack = true;
        myAnim.SetInteger("ActionNum", 3); //hideAnim
        body2D.velocity = Vector3.zero;
    }
    void ShootCard()
    {
        LocalScale(transform.position.x < player.transform.position.x);
        GameObject spawn = Instantiate(cardPrefab, cardSpawnPosition.transform.position, Quaternion.identity);
        Vector3 dir = (GameManager.instance.playerAttack.transform.position - cardSpawnPosition.transform.position).normalized;
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        // Adds up to 20 degrees of random spread either way before rebuilding the unit direction;
        // cards fly at 7 units per second.
        angle += Random.Range(-20f, 20f);
        angle *= Mathf.Deg2Rad;
        dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);

        spawn.GetComponent<Rigidbody2D>().velocity = dir * 7;
    }
    public void FinishAttack()
    {
        myAnim.SetInteger("ActionNum", 0);

        aiPath.canMove = true;
        aiPath.canSearch = true;
        // Sends the marker to a new random point for the next stretch of wandering.
        destinationSetter.target.position = GameManager.instance.GetRandomWalkableSMALL();
        isMidAttack = false;
        abilityCoolDown = Random.Range(1.5f, 3.5f);
        abilityCoolDown += 3f * (1 - (currentHP / maxHP));
    }

    #endregion

}
