/*
 * Places up to four chairs around a table when it starts. Each side is tested with IsWalkable,
 * which looks up the nearest A* grid node and also makes a random roll, so a side with free space
 * gets its chair only about 80% of the time. The four sides are rolled independently. On level 1
 * every chair spawned shares one randomly chosen material.
 */
using UnityEngine;
using Pathfinding;

public class PropTable : MonoBehaviour {

    public GameObject chairTop;
    public GameObject chairLeft;
    public GameObject chairRight;
    public GameObject chairBottom;

    public float leftRightDistance = 1f;

    public Material[] materials;

    // Start is called before the first frame update
    void Start() {
        // Picked once, so all chairs at this table get the same material.
        int materialRnd = Random.Range(0, materials.Length);

        if (IsWalkable(transform.position + new Vector3(-leftRightDistance, 0,0))) {
            GameObject chair = Instantiate(chairLeft, transform.position + new Vector3(-leftRightDistance, 0, 0), Quaternion.identity);
            if (GameManager.instance.runSettings.levelNumber < 2) {
                chair.GetComponent<SpriteRenderer>().material = materials[materialRnd];
            }
        }

        if (IsWalkable(transform.position + new Vector3(leftRightDistance, 0, 0))) {
            GameObject chair = Instantiate(chairRight, transform.position + new Vector3(leftRightDistance, 0, 0), Quaternion.identity);
            if (GameManager.instance.runSettings.levelNumber < 2) {
                chair.GetComponent<SpriteRenderer>().material = materials[materialRnd];
            }
        }

        if (IsWalkable(transform.position + new Vector3(0, 2, 0))) {
            GameObject chair = Instantiate(chairTop, transform.position + new Vector3(0, 1, 0), Quaternion.identity);
            if (GameManager.instance.runSettings.levelNumber < 2) {
                chair.GetComponent<SpriteRenderer>().material = materials[materialRnd];
            }
        }

        if (IsWalkable(transform.position + new Vector3(0, -1, 0))) {
            GameObject chair = Instantiate(chairBottom, transform.position + new Vector3(0, -1, 0), Quaternion.identity);
            if (GameManager.instance.runSettings.levelNumber < 2) {
                chair.GetComponent<SpriteRenderer>().material = materials[materialRnd];
            }
        }
    }

    /// <summary>
    /// Returns true only when the nearest grid node to the position is walkable and the random roll
    /// passes.
    /// </summary>
    bool IsWalkable(Vector3 propPosition) {
        GridGraph gridGraph = AstarPath.active.data.gridGraph;
        GraphNode node = (gridGraph.GetNearest(propPosition).node);
        gridGraph.Scan();
        // The roll passes only above 0.2, so a walkable spot yields true with an 80% chance.
        if (node.Walkable && Random.Range(0f, 1f)>0.2f) {
            return true;
        }
        return false;
    }
}
