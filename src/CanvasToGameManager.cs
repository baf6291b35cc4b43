/*
 * Hands this object's Canvas to the GameManager singleton when one exists.
 */
using UnityEngine;

public class CanvasToGameManager : MonoBehaviour
{
    private void Awake()
    {
        if (GameManager.instance)
        {
            GameManager.instance.mainCanvas = GetComponent<Canvas>();
        }
    }
}
