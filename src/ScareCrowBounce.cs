using UnityEngine;

/// <summary>
/// Sits on the first boss; while she rolls, a wall sends her off in the reflected direction at the
/// speed of her current roll, which Boss1ScareCrow sets when the roll starts.
/// </summary>
public class ScareCrowBounce : MonoBehaviour
{
    public Rigidbody2D body2D;
    public Boss1ScareCrow boss;
    Vector3 lastFrameVelocity;
    public float currentSpeed;

    void Update()
    {
        lastFrameVelocity = body2D.velocity;
    }

    void OnCollisionEnter2D(Collision2D other)
    {
        if (boss.isRolling && other.gameObject.CompareTag("Wall"))
        {
            // The velocity cached in Update, as the physics step has already changed the body's.
            Vector3 newDirectionVelocity = Vector3.Reflect(lastFrameVelocity.normalized, other.contacts[0].normal);
            body2D.velocity = Vector3.ClampMagnitude(newDirectionVelocity * 1000, currentSpeed);
        }
    }
}
