/*
 * Listens for text-animator events. When the "bg" event fires, it shows the text box's next button
 * and allows advancing.
 */
using Febucci.UI;
using Febucci.UI.Core;
using UnityEngine;
using UnityEngine.UIElements;

public class TextEvents : MonoBehaviour
{
    public TextAnimatorPlayer textAnimatorPlayer;
    public TextBoxManager textBoxManager;
    private void Awake()
    {
        // The subscription is made in Awake so it is in place before any text starts playing.
        textAnimatorPlayer.textAnimator.onEvent += OnEvent;
    }

    void OnEvent(string message)
    {
        Debug.Log("message triggered");
        if(message == "bg")
        {
            Debug.Log("message succesfull");
            textBoxManager.nextButton.SetActive(true);
            textBoxManager.canGoNext = true;
        }
    }
}
