using UnityEngine;

[ExecuteInEditMode]
public class SimpleBlit : MonoBehaviour
{
    public Material TransitionMaterial;

    /// <summary>
    /// Without a material, the image is copied to the destination unchanged.
    /// </summary>
    private void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        if (TransitionMaterial != null)
        {
            Graphics.Blit(src, dst, TransitionMaterial);
        }
        else
        {
            Graphics.Blit(src, dst);
        }
    }
}
