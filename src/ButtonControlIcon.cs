/*
 * Shows the key or button bound to an input action in a text label and refreshes it whenever the
 * control scheme of GameManager's PlayerInput changes. It subscribes on enable and unsubscribes on
 * disable.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

public class ButtonControlIcon : MonoBehaviour
{
    public InputActionReference actionRef;
    public TextMeshProUGUI buttonText;
    PlayerInput playerInput;
    [SerializeField] KeyBindSizeControl sizeControl;

    private void OnEnable()
    {
        if(GameManager.instance)
        {
            playerInput = GameManager.instance.playerInput;
            playerInput.onControlsChanged += UpdateDisplay;
            if(playerInput)
            {
                UpdateDisplay(playerInput);
            }
        }
    }

    private void OnDisable()
    {
        if(playerInput)
        {
            playerInput.onControlsChanged -= UpdateDisplay;
        }
    }

    private void UpdateDisplay(PlayerInput input)
    {
        // Binding 0 is shown for every scheme except "Gamepad", which shows binding 1, so the
        // action's bindings must list the keyboard entry first and the gamepad entry second.
        int bindingIndex = 0;
        string displayString;
        if(GameManager.instance.playerInput.currentControlScheme == "Gamepad")
        {
            bindingIndex = 1;
        }

        if(actionRef)
        {
            displayString = actionRef.action.bindings[bindingIndex].ToDisplayString();
            buttonText.text = displayString;
            sizeControl.UpdateSize();
        }   
    }
}
