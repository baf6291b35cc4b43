/*
 * When the pause menu's exit menu is open, clears the UI selection, waits until the end of the
 * frame and then selects the No button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

public class AbandonRunConfirm : MonoBehaviour
{
    public Button noButton;
    public PauseMenu pauseMenu;

    public void SelectNoButton()
    {
        if (pauseMenu.exitMenuOpened)
        {

            StartCoroutine(WaitForFrame());
        }
    }

    IEnumerator WaitForFrame()
    {
        Debug.Log("no BUTTON SELENEIFJEOIFJEOI");
        // The selection is cleared before the wait, so the No button is selected on an empty
        // selection.
        EventSystem.current.SetSelectedGameObject(null);
        yield return new WaitForEndOfFrame();
        noButton.Select();
    }
}
