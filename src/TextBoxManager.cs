using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Events;
using Febucci.UI;
using UnityEngine.EventSystems;
using Assets.SimpleLocalization;

public class TextBoxManager : MonoBehaviour
{
    public GameObject textBox;
    private Animator boxAnim;
    public TextMeshProUGUI theText;
    public Text nameDialogue;
    public string nameHolder;

    public TextAsset textFile;
    public string[] textLines;

    public int currentLine;
    public int endAtLine;

    public bool isDestroyed;
    public bool isActive;
    public bool stopPlayerMovement;

    public bool isTyping;
    private bool cancelTyping;
    public float typeSpeed;

    public bool setOfSomethingElse;
    public UnityEvent OtherFunctions;

    public bool canGoNext;
    public GameObject nextButton;

    public TextAnimatorPlayer textAnimator;

    public bool speedUp;

    private PlayerInput playerInput;




    private void Start()
    {
        playerInput = GameManager.instance.playerInput;
        boxAnim = textBox.GetComponent<Animator>();
        if(textFile != null)
        {
            // The file is split on newline only, and each piece becomes one line index.
            textLines = (textFile.text.Split('\n'));
        }
        
        // An endAtLine of 0 means run to the last line; for 5 lines it becomes 4.
        if (endAtLine == 0)
        {
            endAtLine = textLines.Length - 1;
        }

        if (isActive)
        {
            EnableTextBox();
        }
        else
        {
            DisableTextBox();
        }

        StartCoroutine(StartDelay());
    }
    private IEnumerator StartDelay()
    {
        yield return new WaitForSeconds(2f);
        currentLine += 1;

        Vector3 basePosition = theText.rectTransform.position;
        // The text is moved far off screen while the new line is set, then put back 0.1 seconds
        // later.
        theText.rectTransform.position = theText.rectTransform.position * 10000;
        TextScroll(textLines[currentLine]);
        yield return new WaitForSeconds(0.1f);
        theText.rectTransform.position = basePosition;
    }
    private void Update()
    {
        if (!isActive || GameManager.instance.gameIsPaused)
        {
            return;
        }

        // Text attack weird check
        if (playerInput.actions["Submit"].WasPressedThisFrame() || playerInput.actions["Attack"].WasPressedThisFrame() || Mouse.current.leftButton.wasPressedThisFrame)
        {
            // A press while typing only sets cancelTyping. A press after typing has ended moves to
            // the next line and hides the next button until canGoNext is set again.
            if (canGoNext && !speedUp)
            {
                if (!isTyping)
                {
                    currentLine += 1;
                    // Moving past endAtLine closes the box first, and only then runs the extra
                    // events.
                    if (currentLine > endAtLine)
                    {
                        DisableTextBox();

                        if (setOfSomethingElse)
                        {
                            OtherFunctions.Invoke();
                        }
                    }
                    else
                    {
                        TextScroll(textLines[currentLine]);
                    }
                    canGoNext = false;
                    nextButton.SetActive(false);
                }
                else if(isTyping && !cancelTyping)
                {
                    cancelTyping = true;
                }
            }
        }
        // Text attack weird check
        if (playerInput.actions["Submit"].IsPressed() || playerInput.actions["Attack"].IsPressed() || Mouse.current.leftButton.isPressed)
        {
            // While the input is held and the line is still typing, or the speed-up is already on,
            // typing runs at 8x. Releasing the input, or holding it on a finished line without the
            // speed-up, returns it to 1x.
            if (!canGoNext || (speedUp && canGoNext))
            {
                textAnimator.SetTypewriterSpeed(8f);
                speedUp = true;
                return;
            }
        }

        textAnimator.SetTypewriterSpeed(1f);
        speedUp = false;
    }

    private void TextScroll(string lineOfText)
    {
        // The text is localized first, and "<?bg> " is appended after the localized line.
        theText.text = LocalizationManager.Localize(lineOfText) + "<?bg> ";
    }




    public void EnableTextBox()
    {
        // The box only opens while at least one line lies past currentLine; at the last line, the
        // call does nothing.
        if(endAtLine > currentLine)
        {
            StopCoroutine("EnableEnum");
            StartCoroutine("EnableEnum");
        }
    }
    private IEnumerator EnableEnum()
    {
        isActive = true;
        yield return new WaitForSeconds(0.5f);
        textBox.SetActive(true);
        nameDialogue.text = nameHolder;
        // The line is set after a 0.5 second delay, once the box is active again.
        TextScroll(textLines[currentLine]);
    }

    public void DisableTextBox()
    {
        StopCoroutine("DisableEnum");
        StartCoroutine("DisableEnum");
    }
    private IEnumerator DisableEnum()
    {
        // isActive stays true during the 0.5 second close, so input is still handled until the box
        // is hidden.
        boxAnim.SetInteger("ActionNum", 0);
        yield return new WaitForSeconds(0.5f);
        textBox.SetActive(false);
        isActive = false;
    }

    public void ReloadScript(TextAsset theText)
    {
        if (theText != null)
        {
            currentLine = 0;

            textLines = new string[1];
            textLines = (theText.text.Split('\n'));
            endAtLine = textLines.Length - 1;
        }
    }
}
