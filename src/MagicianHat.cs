/*
 * A hat that dies once when hit by a player projectile or through HitWithCode. On death it leaves
 * the alive-enemy list, plays its death animation, tells its Magician at the end of the frame and
 * removes itself after one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class MagicianHat : MonoBehaviour
{
    private bool isAlive = true;

    public Animator myAnim;

    public Magician magician;
    
    void Awake()
    {
        myAnim.SetInteger("ActionNum", -100);
    }

    public void HitWithCode()
    {
        // isAlive stops a second hit from starting another Death.
        if(this.isAlive)
        {
            this.isAlive = false;
            StartCoroutine(Death());
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if(other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
        {
            if(this.isAlive)
            {
                this.isAlive = false;
                StartCoroutine(Death());
            }
        }
    }

    public IEnumerator Death()
    {
        GameManager.instance.enemyListAlive.Remove(GetComponent<EnemyBase>());
        myAnim.SetInteger("ActionNum", -99);
        // The magician is told only after the death animation state has been set for this frame.
        yield return new WaitForEndOfFrame();
        magician.HatDestroyed(this);

        yield return new WaitForSeconds(1);
        Destroy(gameObject);
    }
}
