using UnityEngine;

public class TimeController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.I))
        {
            Time.timeScale -= 0.1f;
            Debug.Log("Time Scale: " + Time.timeScale);
            return;
        }
        if (Input.GetKeyDown(KeyCode.O))
        {
            Time.timeScale += 0.1f;
            Debug.Log("Time Scale: " + Time.timeScale);
        }
    }
}
