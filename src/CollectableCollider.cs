/*
 * Collects a coin as soon as its collectable-tagged collider touches this trigger.
 */
using UnityEngine;

public class CollectableCollider : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.CompareTag("Collectable"))
        {
            other.GetComponentInParent<Coin>().PickUp();
        }
    }
}
