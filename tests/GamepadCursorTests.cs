// J62 the gamepad cursor: PauseMenu.OpenGamepadCursor shows it, the stick moves the virtual mouse, south presses its button.
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class GamepadCursorTests : EngineTest
{
    [Fact]
    public void StickMovesTheVirtualCursorWhileOpenersKeepItShown()
    {
        var gm = NewGameManager();
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var pause = new GameObject("PauseMenu").AddComponent<PauseMenu>();
        pause.canBePaused = false;
        pause.soundMutedImage = pause.gameObject.AddComponent<Image>();
        pause.musicMutedImage = new GameObject("Music").AddComponent<Image>();
        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        canvas.gameObject.AddComponent<RectTransform>();
        var control = new GameObject("GamepadCursor");
        control.SetActive(false);
        var cursorImage = new GameObject("Cursor");
        cursorImage.transform.SetParent(canvas.transform);
        var cursorRect = cursorImage.AddComponent<RectTransform>();
        var cursor = control.AddComponent<GamepadCursor>();
        // GamepadCursor keeps its RectTransform references in private fields, so reflection sets
        // them as a scene would. The control object was made inactive first, so nothing on it runs
        // before these are in place and the pause menu activates it.
        typeof(GamepadCursor).GetField("cursorTransform", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(cursor, cursorRect);
        typeof(GamepadCursor).GetField("canvasRectTransform", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(cursor, canvas.GetComponent<RectTransform>());
        cursor.canvas = canvas;
        pause.gamepadCursorControl = control;
        // The player input is switched to the Gamepad scheme with the current pad before opening,
        // so the pause menu takes its gamepad path; the asserts below check that it hid the system
        // cursor and cleared usingMouseAndKeyboard.
        gm.playerInput.SwitchCurrentControlScheme("Gamepad", Gamepad.current);
        Frames(1);

        // Two openers with different ids, 3 and 5, each hold the cursor open; the closing steps at
        // the end rely on both being recorded.
        pause.OpenGamepadCursor(true, 3);
        pause.OpenGamepadCursor(true, 5);
        Frames(1);
        Assert.True(control.activeSelf);
        Assert.False(Cursor.visible);
        Assert.False(gm.usingMouseAndKeyboard);
        // The virtual mouse is taken as the last Mouse in InputSystem.devices, and NotSame proves
        // it is a new device rather than the real Mouse.current.
        var virtualMouse = System.Linq.Enumerable.Last(System.Linq.Enumerable.OfType<Mouse>(InputSystem.devices));
        Assert.NotSame(Mouse.current, virtualMouse);
        Vector2 start = virtualMouse.position.ReadValue();

        Gamepad.current.leftStick.SetValue(new Vector2(1, 0));
        // Full right stick held for half a second must carry the cursor more than 100 pixels, yet
        // it stays at least 35 pixels inside the screen's edges.
        Engine.Seconds(0.5f);
        Gamepad.current.leftStick.SetValue(Vector2.zero);
        Frames(1);
        Vector2 moved = virtualMouse.position.ReadValue();
        Assert.True(moved.x > start.x + 100, "moved " + start + " -> " + moved);
        Assert.InRange(moved.x, 35f, Screen.width - 35f);

        Gamepad.current.buttonSouth.Hold(true);
        // Two frames let the south press be read and passed on to the virtual mouse's left button.
        Frames(2);
        Assert.True(virtualMouse.leftButton.isPressed);
        Gamepad.current.buttonSouth.Hold(false);

        // Closing id 3 leaves the cursor shown because id 5 still holds it; closing 5 hides it and
        // removes the virtual mouse from the device list.
        pause.OpenGamepadCursor(false, 3);
        Assert.True(control.activeSelf);
        pause.OpenGamepadCursor(false, 5);
        Assert.False(control.activeSelf);
        Assert.DoesNotContain(virtualMouse, InputSystem.devices);
    }
}
