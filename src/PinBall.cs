/*
 * A ball the player knocks toward a boss. Melee and ranged hits send it away from the attacker,
 * snapping to aim one unit above the boss when the two headings are close. isGreen is set through
 * ChangeToGreen and ChangeToRed and is read by PinballPillar.
 */
using RoboRyanTron.Unite2017.Sets;
using UnityEngine;

public class PinBall : MonoBehaviour
{
    public Animator myAnim;
    public Rigidbody2D body2D;
    public GameObject bossObject;
    public bool isGreen;
    public AudioClip hitAudio;
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("PlayerProjectile"))
        {
            // A hit that CheckDamageID reports for its damageID and 22 is ignored: no sound, no
            // redirect and no speed change.
            if (GameManager.instance.CheckDamageID(other.GetComponent<PlayerDamage>().damageID, 22))
            {
                return;
            }
            GameManager.instance.soundEffetcs.PlayAudio(hitAudio, 0.9f, 1.1f, 1f, 42, false, transform.position);
            myAnim.SetInteger("ActionNum", 1);
            // Melee pushes away from the player's position. Ranged hits below push away from the
            // projectile's own position.
            Vector3 directionBeforeCollision = -(GameManager.instance.playerAttack.transform.position - transform.position).normalized;
            Vector3 idealDirection = (bossObject.transform.position + Vector3.up - transform.position).normalized;
            
            float angle1 = Mathf.Atan2(directionBeforeCollision.y, directionBeforeCollision.x) * Mathf.Rad2Deg;
            float angle2 = Mathf.Atan2(idealDirection.y, idealDirection.x) * Mathf.Rad2Deg;

            // Headings are compared in degrees. A push at 30° with the boss at 70° differs by 40
            // and snaps toward the boss, while one at 140° differs by 70 and keeps the push. The
            // ranged branch uses 50° instead.
            if (Mathf.Abs(angle1 - angle2) < 60)
            {
                body2D.velocity = idealDirection;
            }
            else
            {
                body2D.velocity = directionBeforeCollision;
            }
        } 
        else if (other.CompareTag("PlayerProjectileRanged"))
        {
            GameManager.instance.soundEffetcs.PlayAudio(hitAudio, 0.9f, 1.1f, 1f, 42, false, transform.position);
            myAnim.SetInteger("ActionNum", 1);
            Vector3 directionBeforeCollision = -(other.transform.position - transform.position).normalized;
            Vector3 idealDirection = (bossObject.transform.position + Vector3.up - transform.position).normalized;

            float angle1 = Mathf.Atan2(directionBeforeCollision.y, directionBeforeCollision.x) * Mathf.Rad2Deg;
            float angle2 = Mathf.Atan2(idealDirection.y, idealDirection.x) * Mathf.Rad2Deg;

            if (Mathf.Abs(angle1 - angle2) < 50)
            {
                body2D.velocity = idealDirection;
            }
            else
            {
                body2D.velocity = directionBeforeCollision;
            }

        }
        
        // This runs for any trigger, so other overlaps also reset the speed to 7 while keeping the
        // direction; a zero velocity stays zero.
        body2D.velocity = body2D.velocity.normalized * 7f;
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.name.Contains("PinBallPillar"))
        {
            myAnim.SetInteger("ActionNum", 0);
            GameManager.instance.soundEffetcs.PlayAudio(hitAudio, 0.9f, 1.1f, 1f, 42, false, transform.position);
        }
    }

    public void DestroyPinball()
    {
        Destroy(gameObject);
    }

    public void ChangeToGreen()
    {
        isGreen = true;
    }

    public void ChangeToRed()
    {
        isGreen = false;
    }
}
