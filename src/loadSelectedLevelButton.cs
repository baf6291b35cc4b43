using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSelectedLevelButton : MonoBehaviour
{
    // Name of the scene to load 
    public string levelName;
	
	public void LoadLevel() 
	{
		// Loads by scene name; levelName must match a scene in the build.
		Application.LoadLevel(levelName);
    }
}
