/*
 * Moves controller focus onto the sound slider when the settings menu is open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class SoundSettingsMenu : MonoBehaviour
{
    public Slider soundSlider;
    public PauseMenu pauseMenu;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
    public void SelectNoButton()
    {
        if (pauseMenu.settingsMenuOpened)
        {
            StartCoroutine(WaitForFrame());
        }
    }
    IEnumerator WaitForFrame()
    {
        // The selection is cleared first and the slider is selected only after the frame ends, so
        // the new selection is applied after this frame's UI handling.
        EventSystem.current.SetSelectedGameObject(null);
        yield return new WaitForEndOfFrame();
        soundSlider.Select();
    }
}
