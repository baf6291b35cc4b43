using UnityEngine;

public class MaterialRandomizer : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public Material[] materials;

    // Start is called before the first frame update
    void Start()
    {
        // An empty array leaves the renderer's existing material untouched; the int overload of
        // Random.Range excludes the max, so every index is reachable.
        if (materials.Length != 0)
        {
            spriteRenderer.material = materials[Random.Range(0, materials.Length)];
        }
    }
}
