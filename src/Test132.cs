/*
 * Each frame, sets the body's velocity toward endPosition.
 */
using UnityEngine;

public class Test132 : MonoBehaviour
{
    public Vector3 endPosition;

    public float speed;
    public Rigidbody2D body2d;
    void Start()
    {
    }

    void Update()
    {
        // Lerp clamps speed to [0, 1], so the velocity is that fraction of the remaining offset;
        // speed 0.5 with 4 units left gives a velocity of 2.
        Vector3 endPos = Vector3.Lerp(transform.position, endPosition, speed);
        endPos = endPos - transform.position;
        body2d.velocity = endPos;
    }
}
