using UnityEngine;

public class WallTiles : MonoBehaviour
{
    public Sprite[] wallSprites;
    public SpriteRenderer spriteRenderer;

    // Start is called before the first frame update
    void Start()
    {
        // levelNumber is treated as 1-based, so level 1 uses wallSprites[0]. Level 0 keeps the
        // sprite already on the renderer.
        if(GameManager.instance.runSettings.levelNumber > 0)
        {
            spriteRenderer.sprite = wallSprites[GameManager.instance.runSettings.levelNumber - 1];
        }
        
    }
}
