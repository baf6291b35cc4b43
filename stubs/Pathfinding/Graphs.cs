// Stand-in for the A* Pathfinding Project's graphs: AstarPath.active, its graph data, grid graphs whose nodes are
// walkable where no collider on the obstacle mask stands (checked with Physics2D), Scan and GetNearest.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pathfinding;

/// <summary>The scene's pathfinding object. Awake makes it the active one and scans its graphs.</summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    public AstarData data = new AstarData();
    public bool scanOnStartup = true;

    static AstarPath() { Engine.OnReset += () => active = null; }

    void Awake()
    {
        active = this;
        if (scanOnStartup) Scan();
    }
    void OnDestroy() { if (ReferenceEquals(active, this)) active = null; }

    /// <summary>Rebuilds every graph's nodes from the colliders that stand now.</summary>
    public void Scan() { foreach (var g in data.graphs) g?.Scan(); }

    /// <summary>The node nearest to the position over all graphs, walkable or not (an earlier graph wins a tie).</summary>
    public NNInfo GetNearest(Vector3 position)
    {
        var best = new NNInfo();
        float bestDist = float.PositiveInfinity;
        foreach (var g in data.graphs)
        {
            if (g == null) continue;
            var info = g.GetNearest(position);
            if (info.node == null) continue;
            float d = ((Vector2)(info.position - position)).sqrMagnitude;
            if (d < bestDist) { bestDist = d; best = info; }
        }
        return best;
    }
}

namespace Pathfinding
{
    /// <summary>The graphs of an AstarPath. A removed graph leaves an empty (null) slot, so the others keep their index.</summary>
    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];
        /// <summary>The first grid graph.</summary>
        public GridGraph gridGraph => graphs.OfType<GridGraph>().FirstOrDefault();

        public NavGraph AddGraph(Type type)
        {
            var g = (NavGraph)Activator.CreateInstance(type);
            Array.Resize(ref graphs, graphs.Length + 1);
            graphs[graphs.Length - 1] = g;
            return g;
        }

        public bool RemoveGraph(NavGraph graph)
        {
            int i = graph == null ? -1 : Array.IndexOf(graphs, graph);
            if (i < 0) return false;
            graphs[i] = null;
            return true;
        }
    }

    public abstract class NavGraph
    {
        public abstract void Scan();
        public abstract NNInfo GetNearest(Vector3 position);
    }

    /// <summary>Obstacle check of a grid graph: a node is blocked when a collider on mask overlaps a circle of
    /// diameter (in nodes) around its centre.</summary>
    public class GraphCollision
    {
        public bool collisionCheck = true;
        public LayerMask mask;
        public float diameter = 1f;
    }

    /// <summary>A grid of width x depth square nodes of nodeSize in the XY plane, centred on center. Node (x, z) sits
    /// at nodes[z * width + x]; z runs along world y.</summary>
    public class GridGraph : NavGraph
    {
        public Vector3 center;
        public int width = 10, depth = 10;
        public float nodeSize = 1f;
        public GraphCollision collision = new GraphCollision();
        GridNode[] nodeArray;

        /// <summary>The nodes; read before any scan, the graph scans first.</summary>
        public GridNode[] nodes { get { if (nodeArray == null || nodeArray.Length != width * depth) Scan(); return nodeArray; } }

        public void SetDimensions(int width, int depth, float nodeSize)
        {
            this.width = width; this.depth = depth; this.nodeSize = nodeSize;
            nodeArray = null;
        }

        Vector3 NodeCenter(int x, int z) =>
            center + new Vector3((x + 0.5f - width * 0.5f) * nodeSize, (z + 0.5f - depth * 0.5f) * nodeSize, 0);

        public override void Scan()
        {
            if (nodeArray == null || nodeArray.Length != width * depth)
            {
                nodeArray = new GridNode[Math.Max(0, width * depth)];
                for (int i = 0; i < nodeArray.Length; i++) nodeArray[i] = new GridNode();
            }
            // A collider that only touches the circle's rim (a wall on the next cell's edge) does not block.
            float radius = Mathf.Max(0.001f, collision.diameter * nodeSize * 0.5f - 0.001f * nodeSize);
            for (int z = 0; z < depth; z++)
                for (int x = 0; x < width; x++)
                {
                    var node = nodeArray[z * width + x];
                    Vector3 p = NodeCenter(x, z);
                    node.position = (Int3)p;
                    node.Walkable = !collision.collisionCheck || Physics2D.OverlapCircle(p, radius, collision.mask) == null;
                }
        }

        /// <summary>The node whose cell holds the position (clamped to the grid), walkable or not.</summary>
        public override NNInfo GetNearest(Vector3 position)
        {
            var all = nodes;
            if (all.Length == 0) return new NNInfo();
            Vector3 local = position - center;
            int x = Mathf.Clamp(Mathf.FloorToInt(local.x / nodeSize + width * 0.5f), 0, width - 1);
            int z = Mathf.Clamp(Mathf.FloorToInt(local.y / nodeSize + depth * 0.5f), 0, depth - 1);
            var node = all[z * width + x];
            return new NNInfo(node, (Vector3)node.position);
        }
    }

    public struct NNInfo
    {
        public GraphNode node;
        public Vector3 position;
        public NNInfo(GraphNode node, Vector3 position) { this.node = node; this.position = position; }
    }

    public class GraphNode
    {
        public bool Walkable = true;
        /// <summary>World position in thousandths, as the package keeps it.</summary>
        public Int3 position;
    }

    public class GridNode : GraphNode { }

    /// <summary>An integer position in thousandths of a unit.</summary>
    public struct Int3
    {
        const int Precision = 1000;
        public int x, y, z;
        public Int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static explicit operator Vector3(Int3 p) => new Vector3(p.x / (float)Precision, p.y / (float)Precision, p.z / (float)Precision);
        public static explicit operator Int3(Vector3 v) =>
            new Int3((int)Math.Round(v.x * Precision), (int)Math.Round(v.y * Precision), (int)Math.Round(v.z * Precision));
        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }
}
