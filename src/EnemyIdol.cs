/*
 * A destructible idol that can grow taller and takes damage from player projectiles. Grow reveals
 * the next floor piece and raises the idol sprite. Trigger hits from either player projectile tag
 * play the hit animation and then subtract damage. Once HP is at or below zero, the idol reports
 * its destruction to gmIdols, spawns a puff and destroys itself.
 */
using UnityEngine;

public class EnemyIdol : MonoBehaviour
{
    public GameObject[] idolFloorObjects;
    public GameObject idolObject;
    public Animator myAnim;
    public SpriteRenderer idolSpriteRenderer;
    public GM_Idols gmIdols;
    /// <summary>
    /// Set once HP is used up, so triggers that arrive before Destroy takes effect are ignored.
    /// </summary>
    private bool isDestroyed = false;

    public float HP = 100f;
    public int enemyID;
    public int currentHeight = 0;

    public void Grow(){
        // Indexes by the current height, so each Grow needs one more entry in idolFloorObjects. A
        // call past the array's end throws.
        idolFloorObjects[currentHeight].SetActive(true);
        myAnim.Play("IdolGrow");
        currentHeight += 1;
        // Each level lifts the idol 0.1875 units; after three Grow calls it sits 0.5625 units up.
        idolObject.transform.localPosition = Vector3.up * 0.1875f * currentHeight;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if(other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
        {
            if (isDestroyed) {return;}
            // Hit runs before this hit's damage is subtracted, so the HP check sees the value left
            // by earlier hits.
            Hit();
            float damageReductionIncrease = 1f;
            if (GameManager.instance.runSettings.currentRelics.Contains(31))
            {
                damageReductionIncrease = GameManager.instance.GetRelicValue(31);
            }
            HP -= damageReductionIncrease * other.GetComponent<PlayerDamage>().ReturnDamage(transform.position).x;
        }
    }

    void Hit()
    {
        myAnim.Play("IdolHit");
        if (HP <= 0f){
            isDestroyed = true;
            GameManager.instance.statCounter.StatChange(55, 1);
            gmIdols.IdolDestroyed(transform.position, enemyID, this);
            Pooler.instance.SmallPuff(transform.position);
            Destroy(gameObject);
        }
    }
}
