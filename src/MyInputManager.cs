/*
 * Start and Update are both empty, so this component does nothing at runtime.
 */
using UnityEngine;

public class MyInputManager : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
