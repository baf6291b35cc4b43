/*
 * Adds an Image to this object and whitens its material.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaterialFixer : MonoBehaviour
{
    private void Awake()
    {
        Image ui = gameObject.AddComponent<Image>();
        ui.material.color = Color.white;
    }
}
