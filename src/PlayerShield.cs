/*
 * Snaps the shield to the player every frame. On Start it spawns an inner shield and sets it to
 * follow innerObjectToFollow, which PlayerShieldInner then tracks by itself.
 */
using UnityEngine;

public class PlayerShield : MonoBehaviour
{
    public GameObject targetToFollow;
    public GameObject innerShieldPrefab;
    public GameObject innerObjectToFollow;

    void Start()
    {
        targetToFollow = GameManager.instance.playerAttack.gameObject;
        var newObject = Instantiate(innerShieldPrefab, innerObjectToFollow.transform.position, Quaternion.identity);
        newObject.GetComponent<PlayerShieldInner>().objectToFollow = innerObjectToFollow;
    }

    void Update()
    {
        transform.position = targetToFollow.transform.position;
    }
}
