/*
 * Animates the bartender's face during a cutscene. A blink loop starts in Start and runs while the
 * text box manager stays enabled. OpenMouth flashes an open-mouth image on every third call.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assets.SimpleLocalization;

public class BartenderCutscene : MonoBehaviour
{
    public TextBoxManager textBoxManager;
    public CutSceneManager cutSceneManager;

    public GameObject bartenderBlinkImage;
    public GameObject mouthOpenImage;

    public AudioSource audio;
    public AudioClip talkSound;

    private int openMouthCounter;
    private void Start()
    {
        StartCoroutine(BartenderBlink());
    }
    public void OpenMouth()
    {
        openMouthCounter += 1;
        // The counter resets only after firing, so calls one and two do nothing and the third
        // shows the mouth for 0.1 s. Without a mouth image the counter keeps growing and never
        // fires.
        if(openMouthCounter >= 3 && mouthOpenImage)
        {
            StartCoroutine(BartenderMouth());
            openMouthCounter = 0;
        }
    }
    private IEnumerator BartenderMouth()
    {
        mouthOpenImage.SetActive(true);
        yield return new WaitForSeconds(0.1f);
        mouthOpenImage.SetActive(false);
    }
    private IEnumerator BartenderBlink()
    {
        // Checked after each full blink cycle, so the loop ends once the text box manager is
        // disabled or the blink image is gone.
        while (textBoxManager.enabled && bartenderBlinkImage)
        {
            bartenderBlinkImage.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            bartenderBlinkImage.SetActive(false);

            // About one blink in five is followed by a second one.
            if (UnityEngine.Random.Range(0f, 1f) > 0.8)
            {
                yield return new WaitForSeconds(0.1f);
                bartenderBlinkImage.SetActive(true);
                yield return new WaitForSeconds(0.1f);
                bartenderBlinkImage.SetActive(false);
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
        }
    }
}
