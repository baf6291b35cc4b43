// Stand-in for the A* Pathfinding Project's movement scripts: AIPath walks its transform straight toward its
// destination at maxSpeed and stops within endReachedDistance; AIDestinationSetter feeds it a target's position.
using UnityEngine;

namespace Pathfinding
{
    public enum CloseToDestinationMode { Stop, ContinueToExactDestination }

    /// <summary>Moves in Update, in the XY plane (z stays as it is). While canSearch is off the path is not
    /// renewed, so it keeps heading for the destination it had when searching stopped.</summary>
    public class AIPath : MonoBehaviour
    {
        public float maxSpeed = 1f;
        public float endReachedDistance = 0.2f;
        public bool canMove = true;
        public bool canSearch = true;
        public CloseToDestinationMode whenCloseToDestination = CloseToDestinationMode.Stop;
        /// <summary>Held for the callers (they also put it on the transform themselves).</summary>
        public float zPosition;
        public bool isStrafing;
        public Vector3 destination = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);

        [System.NonSerialized] Vector3 pathEnd;
        [System.NonSerialized] bool hasPath;
        [System.NonSerialized] Vector3 currentVelocity;
        [System.NonSerialized] bool reached;

        /// <summary>The older name of maxSpeed.</summary>
        public float speed { get => maxSpeed; set => maxSpeed = value; }
        public Vector3 velocity => currentVelocity;
        /// <summary>The point it walks to: the end of its (straight) path, or where it stands without one.</summary>
        public Vector3 steeringTarget => hasPath ? pathEnd : transform.position;
        public bool TargetReached => reached;

        void Update()
        {
            if (canSearch && !float.IsInfinity(destination.x) && !float.IsNaN(destination.x)) { pathEnd = destination; hasPath = true; }
            currentVelocity = Vector3.zero;
            if (!hasPath) { reached = false; return; }
            Vector3 pos = transform.position;
            Vector2 toEnd = (Vector2)(pathEnd - pos);
            float dist = toEnd.magnitude;
            reached = dist <= endReachedDistance;
            if (!canMove || Time.deltaTime <= 0) return;
            if (reached && whenCloseToDestination == CloseToDestinationMode.Stop) return;
            if (dist < 1e-5f) return;
            float step = Mathf.Min(maxSpeed * Time.deltaTime, dist);
            Vector2 move = toEnd / dist * step;
            transform.position = new Vector3(pos.x + move.x, pos.y + move.y, pos.z);
            currentVelocity = (Vector3)(move / Time.deltaTime);
            reached = dist - step <= endReachedDistance;
        }
    }

    /// <summary>Each Update sets the AIPath on the same object to head for target's position.</summary>
    public class AIDestinationSetter : MonoBehaviour
    {
        public Transform target;
        [System.NonSerialized] AIPath ai;

        void Update()
        {
            if (target == null) return;
            if (ai == null) ai = GetComponent<AIPath>();
            if (ai != null) ai.destination = target.position;
        }
    }
}
