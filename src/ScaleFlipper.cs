/*
 * Copies the parent's local scale onto this object every frame.
 */
using UnityEngine;

public class ScaleFlipper : MonoBehaviour
{
    void Update()
    {
        transform.localScale = transform.parent.transform.localScale;
    }
}
