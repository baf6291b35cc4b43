/*
 * On its first collision, spawns an explosion at the first contact point, rotated so its up axis
 * follows the surface normal, then destroys itself.
 */
using UnityEngine;

public class PlayerProjectile : MonoBehaviour
{
    public float damage;
    public GameObject explosionPrefab;

    void Start()
    {
        
    }

    void Update()
    {
        
    }
    private void OnCollisionEnter2D(Collision2D other)
    {
        ContactPoint2D hit = other.contacts[0];
        Quaternion rot = Quaternion.FromToRotation(Vector3.up, hit.normal);
        Vector3 pos = hit.point;
        // A half turn about the x axis, possible when the normal points straight down, is replaced
        // by a half turn about z so the effect stays in the 2D plane.
        if(rot.x == 1)
        {
            rot = Quaternion.Euler(0, 0, 180);
        }
        Instantiate(explosionPrefab, pos, rot);
        Destroy(gameObject);
    }
}
