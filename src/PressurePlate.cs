/*
 * Fires triggerFunction once, when the player's ground collider or an enemy projectile first
 * enters. Two-way plates fire unTriggerFunction on exit and can then be pressed again.
 */
using UnityEngine;
using UnityEngine.Events;

public class PressurePlate : MonoBehaviour
{
    public UnityEvent triggerFunction;
    public UnityEvent unTriggerFunction;
    public bool isTwoWaySwitch, isPressed;
    void OnTriggerEnter2D(Collider2D other)
    {
        if(other.CompareTag("PlayerGround") || other.CompareTag("EnemyProjectile"))
        {
            if(isPressed == false)
            {
                triggerFunction.Invoke();
                isPressed = true;
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if(isTwoWaySwitch == true)
        {
            if(other.CompareTag("PlayerGround") || other.CompareTag("EnemyProjectile"))
            {
                // isPressed is one flag, not a count, so the first qualifying exit releases the
                // plate even if another qualifier remains on it.
                if(isPressed == true)
                {
                    unTriggerFunction.Invoke();
                    isPressed = false;
                }
            }
        }
    }
}
