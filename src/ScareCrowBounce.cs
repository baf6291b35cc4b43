using UnityEngine;

/// <summary>
/// Sits on the first boss; holds the speed of her current roll, which Boss1ScareCrow sets when the
/// roll starts.
/// </summary>
public class ScareCrowBounce : MonoBehaviour
{
    public float currentSpeed;
}
