/*
 * A flip-book sprite animation with two modes. Unpooled objects step frames in a coroutine started
 * at Start and may destroy themselves at the end. Pooled objects are reset through Init, step
 * frames in Update and pass themselves to the kill action when a non-looping run ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpriteChanger : MonoBehaviour
{
    public Sprite[] sprites;
    public float speed =1;
    /// <summary>
    /// Init shows frame 0 itself and resets this to 1, so the next step shows frame 1.
    /// </summary>
    int currentSprite = 1;
    public bool isLooping;
    public bool destroyOnFinish;
    public bool dissableOnFinish;
    public bool paused;
    public bool isPooled;
    public SpriteRenderer spriteRenderer;


    private System.Action<SpriteChanger> _killAction;
    // Start is called before the first frame update
    void Start()
    {
        if(isPooled == false) {
            StartCoroutine(Changer());
        }
	}

    public void Init(System.Action<SpriteChanger> killAction) {
        _killAction= killAction;
        currentSprite = 1;
        timer = 0;
        spriteRenderer.sprite = sprites[0];
        paused = false;
    }
  

    float timer;
    private void Update() {
        if (isPooled == true) {
            timer += Time.deltaTime;

            if (timer >= speed) {
                timer = 0;
                spriteRenderer.sprite = sprites[currentSprite];
                currentSprite++;

                // Wraps once the last frame is shown: with 4 sprites, showing index 3 moves
                // currentSprite to 4, which resets it to 0.
                if (currentSprite + 1 > sprites.Length) {
                    currentSprite = 0;

                    if (isLooping == false) {
                        if (destroyOnFinish || dissableOnFinish) {
                            _killAction(this);
                        }
                    }
                }
            }
        }
    }

    IEnumerator Changer() {
        // speed is seconds per frame, and setting it to 0 at the end of a non-looping run ends
        // this loop.
        while (speed > 0) {
            spriteRenderer.sprite = sprites[currentSprite];
            currentSprite++;
            yield return new WaitForSeconds(speed);
            if (currentSprite + 1 > sprites.Length) {
                currentSprite = 0;

                if (isLooping == false ) {
                    speed = 0;
                    if (destroyOnFinish) {
                        Destroy(gameObject);
                    }
                }
            }
            while (paused) {
                yield return new WaitForEndOfFrame();
            }
        }
    }

}
