/*
 * Copies objectToFollow's position onto this object every frame.
 */
using UnityEngine;

public class PlayerShieldInner : MonoBehaviour
{
    public GameObject objectToFollow;

    void Update()
    {
        transform.position = objectToFollow.transform.position;
    }
}
