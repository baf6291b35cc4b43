/*
 * Stores the most recently awakened instance in a static field; its other methods are empty.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CursorController : MonoBehaviour {
    public static CursorController instance;

    private void Awake() {
        instance = this;
    }

    private void Start() {
    }
    private void Update() {
    }

    public void ActivateDifferentCursor(int cursorID) {
    }
}
