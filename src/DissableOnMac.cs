/*
 * Deactivates its GameObject at start when running as a macOS player.
 */
using UnityEngine;

public class DissableOnMac : MonoBehaviour
{
    void Start()
    {
        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            gameObject.SetActive(false);
        }
    }
}
