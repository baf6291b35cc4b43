/*
 * Runs the title screen. Start applies the saved language and, when a saved run exists, relabels
 * the play button to continue. The first key, click or attack input reveals the menu buttons one
 * by one, and the buttons' handlers either start the game or save and quit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Assets.SimpleLocalization;
using UnityEngine.InputSystem;

public class WelcomeScreenButton : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip startSound;
    public AudioClip clickSound;

    bool buttonPressed;

    public GameObject pressAnyButtonText;
    public Button[] buttons;

    public LocalizedTextMeshPro playButtonTextLocalizer;

    public void Start()
    {
        LocalizationManager.Language = PlayerPrefs.GetString("CurrentLanguage");
        // In the prologue, a saved run past level 2 gets new run settings before the menu shows.
        if (GameManager.instance.isPrologue == true && GameManager.instance.saveLoad.hasSavedRun == true &&  GameManager.instance.runSettings.levelNumber > 2)
        {
            GameManager.instance.SetNewRunSettings(false);
        }
        if (GameManager.instance.saveLoad.hasSavedRun == true)
        {
            playButtonTextLocalizer.LocalizationKey = "Menu.Continue";
            playButtonTextLocalizer.LocalizeIt();
        }
        GameManager.instance.gameIsPaused = false;
    }

    private void Update()
    {
        if (GameManager.instance.levelLoading == true)
            return;
        if (buttonPressed == true)
            return;
        // Mouse input uses isPressed, so holding the button as the scene opens also counts.
        // buttonPressed makes the reveal run only once.
        if (GameManager.instance.playerInput.actions["Attack"].triggered == true || Mouse.current.leftButton.isPressed == true || Keyboard.current.anyKey.wasPressedThisFrame == true || Input.anyKeyDown == true)
        {
            buttonPressed = true;

            OpenButtons();
        }
    }
    public void ButtonClick()
    {
        audioSource.PlayOneShot(clickSound);
    }
    public void OpenButtons()
    {
        StartCoroutine(OpenButtonsIenum());
    }
    IEnumerator OpenButtonsIenum()
    {
        pressAnyButtonText.SetActive(false);

        // The first button shows at once and each next one 0.1 s later, so three buttons are all
        // visible after 0.2 s.
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].gameObject.SetActive(true);
            yield return new WaitForSeconds(.1f);
        }
    }

    public void StartGame()
    {
        GameManager.instance.WelcomeScreenPlay();
        audioSource.PlayOneShot(startSound);
        for (int i =0; i<buttons.Length; i++)
        {
            // Disabling the buttons after Play keeps further clicks from calling StartGame again.
            buttons[i].interactable = false;
        }
    }
   
    public void ExitGame()
    {
        GameManager.instance.saveLoad.Save();
        Application.Quit();
    }
}
