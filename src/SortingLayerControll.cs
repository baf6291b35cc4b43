/*
 * Keeps 2D draw order tied to screen height. The order is world y times 100, rounded and negated,
 * plus priorityNum, so lower objects draw in front. Start picks one target by precedence: a
 * sorting group, then the particle, line or trail flag, then a sprite renderer, and sets its order
 * once. Update recomputes it every frame only while canMove is set, optionally from a custom
 * object or the parent instead of this transform. Line renderers measure from their second point
 * and can be clamped between upperLimit and lowerLimit.
 */
using Pathfinding;
using UnityEngine;
using UnityEngine.Rendering;

public class SortingLayerControll : MonoBehaviour
{
    SpriteRenderer spriteRenderer;
    ParticleSystemRenderer spriteRendererPart;
    LineRenderer lineRenderer;
    TrailRenderer trailRenderer;
    public SortingGroup sortingGroup;
    public int priorityNum;
    public bool canMove;
    public bool inheritParentPosition;

    public GameObject customParent;

    public bool isParticleSystem;
    public bool isLineRenderer;
    public bool isTrailRenderer;
    /// <summary>
    /// -1000 and 1000 act as no-limit markers: the clamp for upperLimit or lowerLimit is skipped
    /// while it holds exactly that value.
    /// </summary>
    public int upperLimit = -1000;
    public int lowerLimit = 1000;
    

    void Start() {
        if(sortingGroup) {
            // Example: y = 1.234 gives round(123.4) = 123, negated to -123, plus priorityNum 5
            // gives -118; an object at y = 0.5 gets -45, which is higher and so draws in front.
            sortingGroup.sortingOrder = Mathf.RoundToInt((transform.position.y * 100)) * -1 + priorityNum;
        } else if(isParticleSystem) {
            spriteRendererPart = GetComponent<ParticleSystemRenderer>();
            spriteRendererPart.sortingOrder = Mathf.RoundToInt((transform.position.y * 100)) * -1 + priorityNum;
        } else if(isLineRenderer) {
            lineRenderer = GetComponent<LineRenderer>();
            // Uses point index 1 of the line rather than the transform, so the line needs at least
            // two points.
            lineRenderer.sortingOrder = Mathf.RoundToInt((lineRenderer.GetPosition(1).y * 100)) * -1 + priorityNum;

            // upperLimit caps the order from above and lowerLimit raises it from below; with
            // upperLimit 50, a computed 120 becomes 50.
            if (lineRenderer.sortingOrder > upperLimit && upperLimit != -1000) {
                lineRenderer.sortingOrder = upperLimit;
                return;
            }
            if (lineRenderer.sortingOrder < lowerLimit && lowerLimit != 1000) {
                lineRenderer.sortingOrder = lowerLimit;
                return;
            }
        }else if(isTrailRenderer) {
            trailRenderer = GetComponent<TrailRenderer>();
            trailRenderer.sortingOrder = Mathf.RoundToInt((transform.position.y * 100)) * -1 + priorityNum;
        } else {
            spriteRenderer = GetComponent<SpriteRenderer>();
            spriteRenderer.sortingOrder = Mathf.RoundToInt((transform.position.y * 100)) * -1 + priorityNum;
        }
    }

    /// <summary>
    /// The renderer fields are fetched only in Start, for the branch chosen there, so the flags and
    /// sortingGroup must stay as they were or Update touches a field that was never set.
    /// </summary>
    void Update()
    {
        if (canMove) {
            if (sortingGroup) {
                // With inheritance on, customParent wins when assigned; otherwise the object must
                // have a transform parent.
                if (inheritParentPosition) {
                    if(customParent != null) {
                        sortingGroup.sortingOrder = Mathf.RoundToInt((customParent.transform.position.y * 100)) * -1 + priorityNum;
                        return;
                    }
                    sortingGroup.sortingOrder = Mathf.RoundToInt((transform.parent.position.y * 100)) * -1 + priorityNum;
                } else {
                    sortingGroup.sortingOrder = Mathf.RoundToInt((transform.position.y * 100)) * -1 + priorityNum;
                }
            } else if (isParticleSystem) {
                if (inheritParentPosition) {
                    if(customParent != null) {
                        spriteRendererPart.sortingOrder = Mathf.RoundToInt((customParent.transform.position.y * 100)) * -1 + priorityNum;
                        return;
                    }
                    spriteRendererPart.sortingOrder = Mathf.RoundToInt((transform.parent.position.y * 100)) * -1 + priorityNum;
                } else {
                    spriteRendererPart.sortingOrder = Mathf.RoundToInt((transform.position.y * 100)) * -1 + priorityNum;
                }
            } else if (isLineRenderer) {
                if (inheritParentPosition) {
                    if(customParent != null) {
                        lineRenderer.sortingOrder = Mathf.RoundToInt((customParent.transform.position.y * 100)) * -1 + priorityNum;
                    } else {
                        lineRenderer.sortingOrder = Mathf.RoundToInt((transform.parent.position.y * 100)) * -1 + priorityNum;
                    }

                    // Unlike the other renderer types, the line clamp also applies to orders taken
                    // from a parent.
                    if (lineRenderer.sortingOrder > upperLimit && upperLimit != -1000) {
                        lineRenderer.sortingOrder = upperLimit;
                        return;
                    }
                    if (lineRenderer.sortingOrder < lowerLimit && lowerLimit != 1000) {
                        lineRenderer.sortingOrder = lowerLimit;
                        return;
                    }
                } else {
                    // Without inheritance, the line follows its second point each frame, so moving
                    // that endpoint re-sorts it.
                    lineRenderer.sortingOrder = Mathf.RoundToInt((lineRenderer.GetPosition(1).y * 100)) * -1 + priorityNum;

                    if (lineRenderer.sortingOrder > upperLimit && upperLimit != -1000) {
                        lineRenderer.sortingOrder = upperLimit;
                        return;
                    }
                    if (lineRenderer.sortingOrder < lowerLimit && lowerLimit != 1000) {
                        lineRenderer.sortingOrder = lowerLimit;
                        return;
                    }
                }
            } else if (isTrailRenderer) {
                if (inheritParentPosition) {
                    if(customParent != null) {
                        trailRenderer.sortingOrder = Mathf.RoundToInt((customParent.transform.position.y * 100)) * -1 + priorityNum;
                        return;
                    }
                    trailRenderer.sortingOrder = Mathf.RoundToInt((transform.parent.position.y * 100)) * -1 + priorityNum;
                } else {
                    trailRenderer.sortingOrder = Mathf.RoundToInt((transform.position.y * 100)) * -1 + priorityNum;
                }

            } else {
                if (inheritParentPosition) {
                    if(customParent != null) {
                        spriteRenderer.sortingOrder = Mathf.RoundToInt((customParent.transform.position.y * 100)) * -1 + priorityNum;
                        return;
                    }
                    spriteRenderer.sortingOrder = Mathf.RoundToInt((transform.parent.position.y * 100)) * -1 + priorityNum;
                } else {
                    spriteRenderer.sortingOrder = Mathf.RoundToInt((transform.position.y * 100)) * -1 + priorityNum;
                }
            }
        }
    }
}
