/*
 * Builds a chain of up to five enemies that starts at firstEnemy, then flies this effect object
 * along it, damaging each target after the first, and finally hides its effects and destroys
 * itself. Start fixes the bounce count and starts the coroutine. The coroutine snapshots the alive
 * enemy list, and CreateListOfTargets replaces that snapshot with the chosen chain before any
 * movement begins.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ChainLightning : MonoBehaviour
{
    public int bounceCount;
    public EnemyBase firstEnemy;
    List<EnemyBase> enemys;

    public GameObject mainEffect1;
    public GameObject mainEffect2;
    public GameObject mainEffect3;

    void Start()
    {
        // This overrides any inspector value: four bounces plus firstEnemy gives at most five
        // targets.
        bounceCount = 4;
        StartCoroutine(BounceInum());
    }

    IEnumerator BounceInum()
    {
        enemys = new List<EnemyBase>(GameManager.instance.enemyListAlive);
        if (enemys.Count <= 0)
        {
            Destroy(gameObject);
        }
        CreateListOfTargets();
        for (int i = 0; i < enemys.Count; i++)
        {
            // A target destroyed mid-flight is skipped. The bolt aims half a unit above the
            // enemy's pivot and moves at 100 units per second.
            while(enemys[i] && Vector3.Distance((enemys[i].transform.position + (Vector3.up * 0.5f)), transform.position) > 0.3f)
            {
                transform.position = Vector3.MoveTowards(transform.position, (enemys[i].transform.position + (Vector3.up * 0.5f)), Time.deltaTime * 100);
                yield return null;
            }
            // Index 0 is firstEnemy, which is not hit here.
            if(i > 0 && enemys[i])
            {
                enemys[i].Hit(25, Vector3.zero, new List<int> { 1 }, false);
            }
        }
        yield return new WaitForSeconds(0.2f);
        mainEffect1.SetActive(false);
        mainEffect2.SetActive(false);
        mainEffect3.SetActive(false);
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
    }

    void CreateListOfTargets()
    {
        List<EnemyBase> newEnemyList = new List<EnemyBase>();
        List<EnemyBase> testList = new List<EnemyBase>();
        Vector3 testPosition = transform.position;
        newEnemyList.Add(firstEnemy);
        enemys.Remove(firstEnemy);
        while (bounceCount > 0 && enemys.Count > 0)
        {
            for(int i = 0; i < enemys.Count; i++)
            {
                // Each bounce draws at random from enemies within 6 units of the last chosen
                // target. The first search measures from this object's own position, not from
                // firstEnemy.
                if (enemys[i] && Vector3.Distance(enemys[i].transform.position, testPosition) < 6)
                {
                    testList.Add(enemys[i]);
                }
            }
            if(testList.Count == 0)
            {
                bounceCount = 0;
                break;
            }
            else
            {
                EnemyBase nextTarget = testList[Random.Range(0, testList.Count)];
                testList.Clear();
                newEnemyList.Add(nextTarget);
                enemys.Remove(nextTarget);
                testPosition = nextTarget.transform.position;
            }
            bounceCount--;
        }

        enemys = newEnemyList;
        // A chain holding only firstEnemy means no bounce target was found, so the effect removes
        // itself.
        if(enemys.Count <= 1)
        {
            Destroy(gameObject);
        }
    }
}
