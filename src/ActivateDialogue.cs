/*
 * Starts a conversation in the scene's TextBoxManager when the collider named "Player" is inside
 * this trigger and Submit is pressed. Entering and leaving the trigger sets and clears
 * waitForPress. Update copies the text box's isActive into isActivated every frame, so a press
 * only starts a conversation while no text box is open.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ActivateDialogue : MonoBehaviour
{

    public TextAsset theText;
    public int[] startLine;
    public int endLine;
    public TextBoxManager theTextBox;
    SaveLoad saveLoad;

    bool waitForPress;
    public bool isActivated;
    PlayerInput playerInput;


    // Start is called before the first frame update
    void Start()
    {
        theTextBox = FindObjectOfType<TextBoxManager>();
        saveLoad = GameManager.instance.saveLoad;
        playerInput = GetComponent<PlayerInput>();
    }

    // Update is called once per frame
    void Update()
    {
        if(waitForPress && isActivated == false && playerInput.actions["Submit"].WasPressedThisFrame())
        {
            StartConversation();
        }

        if(theTextBox.isActive)
        {
            isActivated = true;
        } else
        {
            isActivated = false;
        }
    }

    /// <summary>
    /// Matched by GameObject name, not tag, so the player object must be named exactly "Player".
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.name == "Player")
        {
            waitForPress = true;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.name == "Player")
        {
            waitForPress = false;
        }
    }

    void StartConversation()
    {
        if (theTextBox.isActive == false)
        {
            theTextBox.ReloadScript(theText);
            theTextBox.currentLine = 0;
            theTextBox.endAtLine = endLine;
            theTextBox.EnableTextBox();
        }
        // Cleared even when a box was already open, so the player has to leave and re-enter the
        // trigger before another press can start a conversation.
        waitForPress = false;
    }
}
