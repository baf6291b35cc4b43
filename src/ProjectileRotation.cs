/*
 * Turns the sprite to face its Rigidbody2D velocity, in Start and every frame when canChangeCourse
 * is set.
 */
using UnityEngine;

public class ProjectileRotation : MonoBehaviour
{
    public bool canChangeCourse;
    public Rigidbody2D body2D;
    void Start()
    {
        body2D = GetComponent<Rigidbody2D>();
        SetRotation();
    }

    void Update()
    {
        if(canChangeCourse)
        {
            SetRotation();
        }
    }

    void SetRotation()
    {
        float m = body2D.velocity.magnitude;
        if (m <= 0.5f)
            return;

        // Speeds of 0.5 or less keep the old angle. For velocity (1, 1) the look pitch is 315,
        // giving z = -315, which is 45; for (-1, 1) it gives 315 + 180, which is 135.
        Quaternion rotation = Quaternion.LookRotation(body2D.velocity);
        if(body2D.velocity.x > 0)
        {
            transform.eulerAngles = new Vector3(0f, 0f, -rotation.eulerAngles.x);
        }
        else
        {
            transform.eulerAngles = new Vector3(0f, 0f, rotation.eulerAngles.x + 180f );
        }
    }
}
