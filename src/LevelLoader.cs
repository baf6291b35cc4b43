using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Sits on the loading canvas that GameManager creates once and keeps across scenes. LoadScene
/// loads a scene in the background and keeps GameManager.levelLoading true until it is in.
/// </summary>
public class LevelLoader : MonoBehaviour
{
    public static LevelLoader instance;

    private void Awake()
    {
        // Only one loading canvas lives at a time; a second copy removes itself.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
    }

    public void LoadScene(string sceneName)
    {
        StartCoroutine(LoadSceneInum(sceneName));
    }

    IEnumerator LoadSceneInum(string sceneName)
    {
        GameManager.instance.levelLoading = true;

        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
        // Waits by frames, not seconds, so a load started while the game is paused (timeScale 0)
        // still finishes.
        while (!operation.isDone)
        {
            yield return null;
        }

        GameManager.instance.levelLoading = false;
    }
}
