/*
 * Scatters props, occasional power packs and optional traps over a level. Start registers the
 * component with GameManager and defers work to the end of the first frame. It then counts the
 * walkable nodes of the active grid graph, divides by numberOfProps to get the prop count and
 * takes a third of that for traps. Positions come from GameManager's random walkable helpers, and
 * afterwards the graph at index 2 is removed from the A* data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnProps : MonoBehaviour
{
    [Header("number of props = walkableNodes / this")]
    public float numberOfProps =15;
    int propCount;
    int trapCount;
    public GameObject[] props;
    public GameObject powerPack;
    public GameObject[] traps;
    public bool spawnTraps;
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(LateStart());
        GameManager.instance.spawnProps =this;
	}

    IEnumerator LateStart()
    {
        yield return new WaitForEndOfFrame();
        propCount= Mathf.FloorToInt(CountWalkableNodes() / numberOfProps);
        trapCount = propCount;
        Spawn();;
    }

    int CountWalkableNodes() {
        var grid = AstarPath.active.data.gridGraph;

        int walkCount = 0;
        // The loops stop one short of width and depth, so the last column and row are not counted.
        for (int x = 0; x < AstarPath.active.data.gridGraph.width - 1; x++) {
            for (int z = 0; z < AstarPath.active.data.gridGraph.depth - 1; z++) {
                // Grid nodes are stored row by row, so node (x, z) sits at index z * width + x.
                if (grid.nodes[z * grid.width + x].Walkable) {
                    walkCount++;
                }
            }
        }

        if(GameManager.instance.runSettings.currentRelics.Contains(21)) {
            // Relic 21 adds its value as a floored percentage: 450 nodes with value 20 gives 450 +
            // 90 = 540, which at numberOfProps 15 is 36 props instead of 30.
            walkCount += Mathf.FloorToInt(GameManager.instance.GetRelicValue(21) * 0.01f * walkCount);
        }

        return walkCount;
    }

    Vector3 GetSpawnLocation() {
        var grid = AstarPath.active.data.gridGraph;

        // Integer Range excludes its max, so x runs from 0 to width - 2.
        int x = Random.Range(0, AstarPath.active.data.gridGraph.width - 1);
        int z = Random.Range(0, AstarPath.active.data.gridGraph.depth - 1);
        var gridNode = grid.nodes[z * grid.width + x];

        while (gridNode.Walkable == false) {
            x = Random.Range(0, AstarPath.active.data.gridGraph.width - 1);
            z = Random.Range(0, AstarPath.active.data.gridGraph.depth - 1);
            gridNode = grid.nodes[z * grid.width + x];
        }

        return (Vector3)gridNode.position;
    }

    Vector3 GetSpawnLocation2() {
        var grid = (Pathfinding.GridGraph)AstarPath.active.data.graphs[2];

        int x = Random.Range(0, AstarPath.active.data.gridGraph.width - 1);
        int z = Random.Range(0, AstarPath.active.data.gridGraph.depth - 1);
        var gridNode = grid.nodes[z * grid.width + x];

        while (gridNode.Walkable == false) {
            x = Random.Range(0, AstarPath.active.data.gridGraph.width - 1);
            z = Random.Range(0, AstarPath.active.data.gridGraph.depth - 1);
            gridNode = grid.nodes[z * grid.width + x];
        }

        return (Vector3)gridNode.position;
    }

    void Spawn() {
        for (int i = 0; i < propCount; i++) {
            float chance = 0.02f;
            if(GameManager.instance.runSettings.currentRelics.Contains(155)) {
                // Relic 155 scales the 2% chance by its value as a percentage; value 50 gives 0.02
                // + 0.01 = 0.03.
                chance += chance * GameManager.instance.GetRelicValue(155) * 0.01f;
            }

            if(Random.Range(0f, 1f) < chance) {
                Instantiate(powerPack, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
            } else {
                Instantiate(props[Random.Range(0, props.Length)], GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
            }
        }

        if (spawnTraps) {
            // Integer division: 30 props give 10 traps, and relic 214 with value 2 then doubles
            // that to 20.
            trapCount /= 3;

            if(GameManager.instance.runSettings.currentRelics.Contains(214)) {
                trapCount *= Mathf.RoundToInt(GameManager.instance.GetRelicValue(214));
            }
            for (int i = 0; i < trapCount; i++) {
                var trap = Instantiate(traps[Random.Range(0, traps.Length)], GameManager.instance.GetRandom1x1Trap(), Quaternion.identity);
            }
        }

        var graphs = AstarPath.active.data.graphs;
        AstarPath.active.data.RemoveGraph(graphs[2]);
    }

}
