using UnityEngine;

/// <summary>
/// Screen ripple on the camera. RippleEffect starts a wave at a world position with a strength
/// that fades by the friction factor every frame: 40 at 0.5 is 20 the next frame, then 10.
/// </summary>
public class RipplePostProcessor : MonoBehaviour
{
    Vector3 rippleCenter;
    float rippleAmount;
    float rippleFriction;

    private void Update()
    {
        rippleAmount *= rippleFriction;
    }

    public void RippleEffect(Vector3 position, float maxAmount, float friction)
    {
        rippleCenter = position;
        rippleAmount = maxAmount;
        rippleFriction = friction;
    }
}
