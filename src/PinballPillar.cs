/*
 * A pillar that starts its attack (ActionNum 2) when struck by a non-green pinball. FireBullets
 * sprays the bullet ring, and AttackEnd reopens the pillar (1) and re-arms it. isShooting blocks
 * new attacks until AttackEnd runs.
 */
using UnityEngine;

public class PinballPillar : MonoBehaviour
{
    public Animator myAnim;
    public GameObject bulletPrefab;
    private bool isShooting;
    public SpriteRenderer sprite;
    
    public void OpenPillar()
    {
        myAnim.SetInteger("ActionNum", 1);
    }
    
    public void ClosePillar()
    {
        myAnim.SetInteger("ActionNum", 0);
    }

    
    private void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.name.Contains("PinBall") && isShooting == false && other.gameObject.GetComponent<PinBall>().isGreen == false)
        {
            isShooting = true;
            myAnim.SetInteger("ActionNum", 2);
        }
    }

    public void FireBullets()
    {
        int bulletCount = 24;
        // 360 / 24 gives 15°, so the 24 bullets cover the full circle. Each one starts 0.25 units
        // out from a point 0.75 above the pillar and moves at 4.5 units per second.
        float angleStep = 360 / bulletCount;
        for (int i = 0; i < bulletCount; i++)
        {
            float angle = angleStep * i * Mathf.Deg2Rad;
            Vector3 bulletDir = -new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
            
            var tempBullet = Instantiate(bulletPrefab, transform.position + Vector3.up * 0.75f + bulletDir * 0.25f, Quaternion.identity);
            tempBullet.GetComponent<Rigidbody2D>().velocity = (bulletDir * 4.5f);
        }
    }

    public void AttackEnd()
    {
        myAnim.SetInteger("ActionNum", 1);
        isShooting = false;
    }
}
