/*
 * Copies size into the blur material's _Size property every frame, in edit mode as well.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ControlBlur : MonoBehaviour
{
    public Image blur;
    public float size;

    private void Update()
    {
        blur.material.SetFloat("_Size", size);
    }
}
