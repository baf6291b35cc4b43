/*
 * Moves a projectile that can home on a target and can split into a ring of bullets after a delay.
 * Both timers reset on every enable. Player-seeking homing stops after stopFollowingAfterDelay,
 * while other targets are followed as long as they exist.
 */
using UnityEngine;

public class BulletDungeon4 : MonoBehaviour
{
    public Rigidbody2D body2D;
    public Projectile projectile;
    public GameObject target;
    public bool findPlayerOnStart;
    float followTimer; //will stop following after certain time
    public float stopFollowingAfterDelay = 5f;
    public bool splitAfterDelay;
    public float splitDelay = 3f;
    float splitTimer;
    public GameObject splitBullet;
    public int splitAmount;
    public SpriteRenderer sprite;

    private void OnEnable()
    {
        splitTimer = splitDelay;
        followTimer = stopFollowingAfterDelay;
        if (findPlayerOnStart)
        {
            target = GameManager.instance.playerAttack.gameObject;
        }
    }
    void Update()
    {
       //if hit wall while not foollowing, destroy
        if(body2D.velocity.magnitude < 0.1f && !splitAfterDelay && !findPlayerOnStart)
        {
            projectile.Pop();
        }

        //if there is a target and the follow time is not over, follow it
        if (target)
        {
            if (!findPlayerOnStart || followTimer > 0f)
            {
                float magnitude = body2D.velocity.magnitude;
                // Steers toward the target at rate 1.5 × deltaTime. The lerp can shorten the
                // velocity, so scaling by 1000 and clamping restores the old speed, e.g. 3.6 →
                // 3600 → clamped to 4. A zero velocity stays zero.
                body2D.velocity = Vector3.Lerp(body2D.velocity, (target.transform.position - transform.position).normalized * magnitude, 1.5f * Time.deltaTime);
                body2D.velocity = Vector3.ClampMagnitude(body2D.velocity * 1000f, magnitude);
                followTimer -= Time.deltaTime;
            }
        }

        //if stopped, count down and split when zero
        if (splitAfterDelay)
        {

            // In the last second the alpha ping-pongs between 0.75 and 0.
            if (splitTimer <= 1f)
            {
                //pulsating transparency
                float opacity = 1 - (Mathf.PingPong(Time.time * 5f, 0.75f) + 0.25f);
                sprite.color = new Color(1, 1, 1, opacity);
            }
            // Spawns the ring and pops the bullet once the timer reaches zero.
            if (splitTimer <= 0)
            {
                FireBullets();
                projectile.Pop();
            }
            splitTimer -= Time.deltaTime;
        }

    }

    public void FireBullets()
    {

        int bullets = splitAmount;
        // Spreads splitAmount bullets evenly, e.g. 8 → 45° apart.
        float angleStep = 360f / bullets;

        for (int i = 0; i < bullets; i++)
        {
            float projectileDirXposition = (angleStep * i * Mathf.Deg2Rad);
            // Negated, so the first bullet heads toward −x. Each bullet spawns 0.75 above the
            // center plus 0.25 outward and moves at speed 4.5.
            Vector3 projectileVector = -new Vector3(Mathf.Cos(projectileDirXposition), Mathf.Sin(projectileDirXposition), 0);
            GameObject newBullet = Instantiate(splitBullet, transform.position + Vector3.up * .75f + projectileVector * 0.25f, Quaternion.identity);
            newBullet.GetComponent<Rigidbody2D>().velocity = projectileVector * 4.5f;
        }
    }
}
