/*
 * Steps an Image through a sprite array, one frame every speed seconds, starting a new coroutine
 * on each enable. At the end it wraps to index 0, or stops by zeroing speed and optionally
 * destroys the object. While paused is set, it holds after the current frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImageChanger : MonoBehaviour
{
    public float speed = 1;
    public Sprite[] sprites;
    int currentSprite = 1;
    public bool isLooping;
    public bool destroyOnFinish;
    public bool paused;
    public Image image;

    void OnEnable()
    {
        StartCoroutine(Changer());
    }

    IEnumerator Changer()
    {
        while(speed > 0)
        {
            yield return new WaitForSeconds(speed);
            //change out sprite
            image.sprite = sprites[currentSprite];
            //change current sprite
            currentSprite ++;

            // currentSprite starts at 1, so with 3 sprites the first run shows 1, then 2, then
            // wraps to 0; a non-looping run stops there having shown only 1 and 2.
            if(currentSprite + 1 > sprites.Length)
            {
                currentSprite = 0;

                if(!isLooping)
                {
                    speed = 0;

                    if(destroyOnFinish)
                    {
                        Destroy(gameObject);
                    }
                }
            }
            //paused
            while(paused)
            {
                yield return new WaitForEndOfFrame();
            }
            
        }
        

    }
}
