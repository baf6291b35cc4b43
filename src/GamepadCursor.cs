/*
 * Lets a gamepad drive the UI through a virtual mouse device and an on-screen cursor image. It
 * switches between this and the real mouse when the player's control scheme changes. On enable, it
 * creates or re-adds a device named "VirtualMouse" and pairs it with the player's input user. It
 * then places the cursor and subscribes UpdateMotion to input system updates and OnControlsChanged
 * to scheme changes. OnDisable removes the device and both subscriptions. UpdateMotion moves the
 * virtual mouse with the left stick, copies the south button to the left mouse button, and anchors
 * the cursor image. The current mode is mirrored into GameManager.usingMouseAndKeyboard.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Users;

public class GamepadCursor : MonoBehaviour
{
    [SerializeField]
    private PlayerInput playerInput;

    [SerializeField]
    private RectTransform cursorTransform;

    [SerializeField]
    private RectTransform canvasRectTransform;

    [SerializeField]
    public Canvas canvas;

    /// <summary>
    /// Pixels per second at full stick tilt. OnEnableCall replaces it with half the screen width,
    /// giving 960 on a 1920-wide screen.
    /// </summary>
    [SerializeField]
    private float cursorSpeed = 1000f;
    /// <summary>
    /// Keeps the virtual mouse this many pixels inside every screen edge.
    /// </summary>
    [SerializeField]
    private float padding = 35f;

    /// <summary>
    /// The last south-button state written, so a new mouse state is sent only when that state
    /// changes.
    /// </summary>
    private bool previousMouseState;

    private Mouse virtualMouse;
    private Mouse currentMouse;

    private Camera mainCamera;
    
    /// <summary>
    /// Compared with PlayerInput.currentControlScheme, so these strings must match the scheme
    /// names.
    /// </summary>
    private const string gamepadScheme = "Gamepad";
    private const string mouseScheme = "Keyboard&Mouse";

    private string previousControlScheme = "";

    public bool usingMouseAndKeyboard = true;
    /// <summary>
    /// While set, the next motion update starts from the cursor image's position instead of the
    /// virtual mouse's. AnchorCursor clears it.
    /// </summary>
    private bool firstAfterEnable = true;

    Vector2 middleOfScreen;

    /// <summary>
    /// Acceleration factor for stick movement, from 1 to 1.75.
    /// </summary>
    private float speedModifier = 1f;

    public void Awake()
    {
        firstAfterEnable = true;
        currentMouse = Mouse.current;
        mainCamera = Camera.main;
        // Computed once here, using integer division.
        middleOfScreen = new Vector2(Screen.width / 2, Screen.height / 2);
        if(GameManager.instance != null) { playerInput = GameManager.instance.playerInput; 
            // If a gamepad is already active, centers the real mouse, hides the system cursor and
            // shows the cursor image.
            if(playerInput.currentControlScheme == gamepadScheme) { currentMouse.WarpCursorPosition(middleOfScreen); InputState.Change(currentMouse.position, middleOfScreen); Cursor.visible = false; cursorTransform.gameObject.SetActive(true); previousControlScheme = gamepadScheme; usingMouseAndKeyboard = false;  GameManager.instance.usingMouseAndKeyboard = usingMouseAndKeyboard; }
            else { previousControlScheme = mouseScheme; }
        }
        cursorTransform.anchoredPosition = mainCamera.ScreenToWorldPoint(currentMouse.position.ReadValue());
    }

    public void OnEnableCall()
    {
        mainCamera = Camera.main;
        currentMouse = Mouse.current;
        cursorSpeed = Screen.width / 2;
        if (GameManager.instance != null) { playerInput = GameManager.instance.playerInput; }
        // The device is reused across disable and enable and re-added if OnDisable removed it.
        if(virtualMouse == null)
        {
            virtualMouse = (Mouse)InputSystem.AddDevice("VirtualMouse");
        }
        else if (!virtualMouse.added)
        {
            InputSystem.AddDevice(virtualMouse);
        }

        // Pairing makes the virtual mouse's input count for this player's PlayerInput.
        InputUser.PerformPairingWithDevice(virtualMouse, playerInput.user);
        if (cursorTransform != null)
        {
            // Starts the virtual mouse at the real mouse's position.
            InputState.Change(virtualMouse.position, currentMouse.position.ReadValue());
        }

        if (playerInput.currentControlScheme == gamepadScheme) 
        { 
            currentMouse.WarpCursorPosition(middleOfScreen); 
            InputState.Change(currentMouse.position, middleOfScreen); 
            Cursor.visible = false; 
            cursorTransform.gameObject.SetActive(true); 
            cursorTransform.anchoredPosition = currentMouse.position.ReadValue(); 
            previousControlScheme = gamepadScheme; 
            usingMouseAndKeyboard = false; 
            GameManager.instance.usingMouseAndKeyboard = usingMouseAndKeyboard; 
        }
        else { previousControlScheme = mouseScheme; cursorTransform.gameObject.SetActive(false); Cursor.visible = true; }

        Vector2 anchoredStart;
        // Screen Space Overlay canvases need a null camera for this conversion.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, currentMouse.position.ReadValue(), canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : mainCamera, out anchoredStart);
        cursorTransform.anchoredPosition = anchoredStart;

        // Each call adds both handlers again, so every OnEnableCall must be matched by an
        // OnDisable to avoid duplicate callbacks.
        InputSystem.onAfterUpdate += UpdateMotion;
        playerInput.onControlsChanged += OnControlsChanged;
    }

    private void OnEnable()
    {
        firstAfterEnable = true;
        OnEnableCall();
    }

    private void OnDisable()
    {
        // Moves the real mouse to where the virtual one was, so the pointer stays in place when
        // the cursor leaves gamepad mode.
        if(playerInput.currentControlScheme == gamepadScheme) { currentMouse.WarpCursorPosition(virtualMouse.position.ReadValue()); }
        if(virtualMouse != null && virtualMouse.added)
        {
            InputSystem.RemoveDevice(virtualMouse);
        }

        InputSystem.onAfterUpdate -= UpdateMotion;
        playerInput.onControlsChanged -= OnControlsChanged;
    }

    private void UpdateMotion()
    {
        // With no gamepad or no virtual mouse, neither the cursor nor the button state changes.
        if(virtualMouse == null || Gamepad.current == null)
        {
            return;
        }

        Vector2 deltaValue;
        deltaValue = Gamepad.current.leftStick.ReadValue();

        if (deltaValue != Vector2.zero)
        {
            // Holding the stick adds 0.25 per second, so the cursor reaches full speed after 3 s.
            // The factor resets to 1 as soon as the stick is centered.
            speedModifier += Time.unscaledDeltaTime / 4;
            speedModifier = Mathf.Clamp(speedModifier, 1f, 1.75f);
        }
        else { speedModifier = 1f; }

        // On a 1920-wide screen, a fully tilted stick moves the cursor 960 px/s at first and 1680
        // px/s after 3 s. Unscaled time keeps this working while the game is paused.
        deltaValue *= cursorSpeed * Time.unscaledDeltaTime * speedModifier;

        Vector2 currentPosition = virtualMouse.position.ReadValue();
        Vector2 newPosition = currentPosition + deltaValue;

        if (firstAfterEnable)
        {
            newPosition = cursorTransform.position;
        }

        newPosition.x = Mathf.Clamp(newPosition.x, padding, Screen.width - padding);
        newPosition.y = Mathf.Clamp(newPosition.y, padding, Screen.height - padding);

        InputState.Change(virtualMouse.position, newPosition);
        // The delta is written as well as the position, so UI code that reads mouse motion sees
        // the movement.
        InputState.Change(virtualMouse.delta, deltaValue);

        bool aButtonPress = false;
        aButtonPress = Gamepad.current.buttonSouth.IsPressed();

        // Copies the virtual mouse's current state, sets the left button to match the south
        // button, and writes the state back.
        if(previousMouseState != aButtonPress)
        {
            MouseState mouseState = new MouseState();
            virtualMouse.CopyState(out mouseState);
            mouseState.WithButton(MouseButton.Left, aButtonPress);
            InputState.Change(virtualMouse, mouseState);
            previousMouseState = aButtonPress;
        }

        AnchorCursor(newPosition);
    }

    private void AnchorCursor(Vector2 position)
    {
        Vector2 anchoredPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, position, canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : mainCamera, out anchoredPosition);
        cursorTransform.anchoredPosition = anchoredPosition;
        firstAfterEnable = false;
    }

    private void OnControlsChanged(PlayerInput input)
    {
        // On a switch to the mouse, the OS cursor takes over at the virtual mouse's position.
        if (playerInput.currentControlScheme == mouseScheme && previousControlScheme != mouseScheme)
        {
            cursorTransform.gameObject.SetActive(false);
            Cursor.visible = true;
            currentMouse.WarpCursorPosition(virtualMouse.position.ReadValue());
            previousControlScheme = mouseScheme;
            usingMouseAndKeyboard = true;
            GameManager.instance.usingMouseAndKeyboard = usingMouseAndKeyboard;
        }
        else if (playerInput.currentControlScheme == gamepadScheme && previousControlScheme != gamepadScheme)
        {
            Cursor.visible = false;
            cursorTransform.gameObject.SetActive(true);
            InputState.Change(virtualMouse.position, currentMouse.position.ReadValue());
            AnchorCursor(currentMouse.position.ReadValue());
            previousControlScheme = gamepadScheme;
            usingMouseAndKeyboard = false;
            GameManager.instance.usingMouseAndKeyboard = usingMouseAndKeyboard;
        }
    }

    private void Update()
    {
        // Runs the switch logic whenever the recorded scheme differs. A scheme other than these
        // two is then recorded without changing the cursor.
        if(previousControlScheme != playerInput.currentControlScheme) {
            OnControlsChanged(playerInput);
        }
        previousControlScheme = playerInput.currentControlScheme;
    }
}
