using Pathfinding;
using UnityEngine;

/// <summary>
/// Replaces itself with one prop chosen at random from props.
/// </summary>
public class PropSpawn : MonoBehaviour {

    public GameObject[] props;

    // Start is called before the first frame update
    void Start() {
        Instantiate(props[Random.Range(0, props.Length)], transform.position, Quaternion.identity);
        Destroy(gameObject);
    }
}
