/*
 * Makes the rolling player bounce off walls at a fixed speed, with a sound and a screen shake.
 * With relic 92 and outfit 1 it also spawns a lightning line at the contact point. Update records
 * the velocity each frame so the collision handler can reflect the direction the body had before
 * contact.
 */
using UnityEngine;

public class PlayerRolling : MonoBehaviour
{
    public Rigidbody2D body2D;
    Vector3 lastFrameVelocity;
    public float currentSpeed;
    public CameraController cameraController;
    public PlayerAttack playerAttack;
    public AudioSource audioSource;
    public AudioClip collideSound;


    // Start is called before the first frame update
    void Start()
    {
        cameraController = FindObjectOfType<CameraController>();
    }

    void Update()
    {
        lastFrameVelocity = body2D.velocity;
    }

    void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("Wall") && !other.gameObject.CompareTag("Props"))
        {
            Bounce(other.contacts[0].normal, other.contacts[0].point);
        }
    }

    void Bounce(Vector3 collisionNormal, Vector3 collisionPoint)
    {
        // The normalized last-frame velocity is reflected, scaled by 1000 and clamped to 10. Any
        // nonzero incoming speed therefore leaves at exactly 10, while a zero velocity stays zero.
        Vector3 newDirectionVelocity = Vector3.Reflect(lastFrameVelocity.normalized, collisionNormal);
        body2D.velocity = Vector3.ClampMagnitude(newDirectionVelocity * 1000, 10f);
        
        audioSource.pitch = Random.Range(0.9f,1.1f);
        audioSource.PlayOneShot(collideSound);
        cameraController.ScreenShake(0.1f,0.3f);

        if(GameManager.instance.runSettings.currentRelics.Contains(92))
        {
            if(GameManager.instance.CheckOutfitId(1))
            {
                GameManager.instance.skills.SpawnLightningLine(collisionNormal, collisionPoint);
                GameManager.instance.procketRelics.RelicProcked(92,2f);
            }
        }
    }

    Vector3 AddNoiseOnAngle(float min, float max)
    {
        float noiseX = Random.Range(min, max);
        float noiseY = Random.Range(min, max);
        // Each random angle is converted from degrees to radians before its sine is taken, e.g. 90
        // gives 1 and 30 gives 0.5.
        return new Vector3(Mathf.Sin(2 * Mathf.PI * noiseX / 360), Mathf.Sin(2 * Mathf.PI * noiseY / 360), 0f);
    }

}
