/*
 * Draws a full-screen texture over the GUI whose alpha moves each frame toward clear or opaque,
 * depending on the fade direction. Every scene load restarts a fade toward clear and, if a
 * Currency component sits on the same object, refreshes it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Fading : MonoBehaviour {
    public Texture2D fadeOutTexture;       
    public float fadeSpeed = 0.8f;

    private int drawDepth = -1000;         
    /// <summary>
    /// Alpha starts at 1 and the direction at -1, so the screen begins covered and fades in.
    /// </summary>
    private float alpha = 1f;              
    private int fadeDir = -1;              

    private void OnGUI() {
        // With fadeSpeed 0.8, going from 1 to 0 takes about 1.25 seconds, and Clamp01 then holds
        // alpha at the limit.
        alpha += fadeDir * fadeSpeed * Time.deltaTime;
        alpha = Mathf.Clamp01(alpha);

        GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha);
        GUI.depth = drawDepth;
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), fadeOutTexture);
    }

    public float BeginFade(int direction) {
        fadeDir = direction;
        // The speed is returned so a caller can work out how long to wait for the fade.
        return (fadeSpeed);
    }

    private void OnEnable() {
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }
    private void OnDisable() {
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }
    private void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode) {
        BeginFade(-1);
        if (TryGetComponent(out Currency c)) {
            c.UpdateComponents();
        }
    }
}
