using UnityEngine;

public class SpriteRandomer : MonoBehaviour
{
    public Sprite[] sprites;
    public SpriteRenderer spriteRenderer;

    public bool changeAccordingToLevel;
    public bool randomizeDirection;

    public Sprite[] sprites1;
    public Sprite[] sprites2;
    public Sprite[] sprites3;
    public Sprite[] sprites4;
    Sprite[][] allSprites;
    // Start is called before the first frame update
    void Start()
    {
        if (changeAccordingToLevel) {
            allSprites = new Sprite[4][];
            allSprites[0] = sprites1;
            allSprites[1] = sprites2;
            allSprites[2] = sprites3;
            allSprites[3] = sprites4;
            // levelNumber is 1-based and must be 1..4.
            sprites = allSprites[GameManager.instance.runSettings.levelNumber - 1];
        }

        if(sprites.Length != 0) {
            // Reseeds Unity's global random generator from the clock and this object's ID, so
            // objects that start in the same frame differ; this affects every other use of Random.
            Random.seed = (int)System.DateTime.Now.Ticks + GetInstanceID();
            spriteRenderer.sprite = sprites[Random.Range(0, sprites.Length)];
        }

        if (randomizeDirection) {
            // Only z changes; x and y stay fixed.
            transform.position = new Vector3(transform.position.x, transform.position.y, Random.Range(-1f, 1f));
        }
    }

}
