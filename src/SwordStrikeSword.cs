/*
 * Drives a sword-strike effect. On spawn it nudges its depth at random to vary draw order. For
 * player strikes it applies relic-based damage changes, and for boss telegraphs it starts the
 * animation. Animation events are expected to call ChangeAnim, SpawnBloodCircle and DestroySelf.
 * For player strikes with relic 132, destruction first fires a short burst of explosions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwordStrikeSword : MonoBehaviour
{
    public GameObject BloodCircle;
    public bool isPlayerSwordStrike;
    public PlayerDamage damage;
    public bool isBossTelegarph;
    public Animator myAnim;
    void Start()
    {
        // A random z offset in [-0.1, 0.1] varies the draw order between overlapping strikes.
        transform.position += new Vector3(0, 0, Random.Range(-0.1f,0.1f));
        if (isPlayerSwordStrike)
        {
            if (GameManager.instance.runSettings.currentRelics.Contains(130))
            {
                // The relic value is a percentage, so a value of 20 multiplies the damage by 1.2.
                damage.damage = damage.damage * (1 + GameManager.instance.GetRelicValue(130)* 0.01f);
            }
            if (GameManager.instance.runSettings.currentRelics.Contains(135) && GameManager.instance.CheckOutfitId(0))
            {
                damage.damageID.Add(7);
                GameManager.instance.procketRelics.RelicProcked(135, 2f);
            }
            if (GameManager.instance.runSettings.currentRelics.Contains(135) && GameManager.instance.CheckOutfitId(2))
            {
                damage.damageID.Add(9);
                GameManager.instance.procketRelics.RelicProcked(135, 2f);
            }
        }
        if (isBossTelegarph && myAnim)
        {
            myAnim.SetInteger("ActionNum", 1);
        }
    }

    public void ChangeAnim(int num)
    {
        myAnim.SetInteger("ActionNum", num);
    }
    public void SpawnBloodCircle()
    {
        GameObject circle = Instantiate(BloodCircle, transform.position, Quaternion.identity);
        // A random sign of 1 or -1 on the x scale mirrors the circle half of the time.
        int randomDialection = Random.Range(0f, 1f) < 0.5 ? 1 : -1;
        circle.transform.localScale = new Vector3(randomDialection, 1, 1);
    }
    public void DestroySelf()
    {
        if (isPlayerSwordStrike)
        {
            if (GameManager.instance.runSettings.currentRelics.Contains(132))
            {
                StartCoroutine(ClusterExplosions());
            }
            else
            {
                return;
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    IEnumerator ClusterExplosions()
    {
        // The loop spawns three explosions, each offset by up to one unit on x and y and spaced
        // 0.15 s apart. The object is destroyed only after the last one.
        for(int i = 0; i < 3; i++)
        {
            Vector3 randomPosition = new Vector3(Random.Range(-1f,1), Random.Range(-1f, 1), 0f);
            Instantiate(GameManager.instance.playerAbilityExplosion, this.transform.position + randomPosition, Quaternion.identity);
            yield return new WaitForSeconds(0.15f);
        }
        Destroy(this.gameObject);
    }
}
