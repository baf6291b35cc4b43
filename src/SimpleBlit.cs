using UnityEngine;

[ExecuteInEditMode]
public class SimpleBlit : MonoBehaviour
{
    public Material TransitionMaterial;

    /// <summary>
    /// Without a material, nothing is written to the destination.
    /// </summary>
    private void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        if (TransitionMaterial != null)
        {
            Graphics.Blit(src, dst, TransitionMaterial);
        }
    }
}
