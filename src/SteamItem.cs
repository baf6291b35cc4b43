/*
 * Hides its game object at start unless the game is a Steam build.
 */
using UnityEngine;

public class SteamItem : MonoBehaviour
{
    void Start()
    {
        if (!GameManager.instance.isSteamBuild)
        {
            gameObject.SetActive(false);
        }
    }
}
