/*
 * Cycles an Image through sprite frames, holding each for its own duration scaled by
 * animationSpeed. It waits in real time, so it keeps playing while the game is paused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DetailedInstructions : MonoBehaviour
{
    public Sprite[] animationFrames;
    public float[] frameDuration;
    public float animationSpeed = 0.2f;
    [Space(10)]
    public Image image;
    /// <summary>
    /// This is not reset on enable, so the animation resumes where it stopped.
    /// </summary>
    int frameNum;

    private void OnEnable()
    {
        StartCoroutine(StartAnimating());
    }

    IEnumerator StartAnimating()
    {
        while (enabled)
        {
            // frameDuration needs an entry for every frame: a duration of 1 at speed 0.2 waits 0.2
            // seconds, and the sprite changes after that wait.
            yield return new WaitForSecondsRealtime(frameDuration[frameNum] * animationSpeed);
            image.sprite = animationFrames[frameNum];
            frameNum++;
            if (frameNum >= animationFrames.Length)
            {
                frameNum = 0;
            }
        }
    }
}
