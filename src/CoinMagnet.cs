/*
 * Sets a trigger to a 2-unit radius and starts the magnet pull on any coin-tagged collider that
 * enters it.
 */
using UnityEngine;

public class CoinMagnet : MonoBehaviour
{
    private CircleCollider2D circleCollider;
    void Start()
    {
        circleCollider = GetComponent<CircleCollider2D>();
        circleCollider.radius = 2f;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.CompareTag("Coin"))
        {
            other.GetComponentInParent<Coin>().MagnetInum();
        }
    }
}
