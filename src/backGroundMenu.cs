/*
 * Shakes the menu camera repeatedly: starting after 0.1 s, at an interval picked once between 0
 * and 3 s, each time passing 0.4 and a random value between minShake and maxShake.
 */
using UnityEngine;

public class backGroundMenu : MonoBehaviour
{
    CameraController cameraController;
    public float maxShake;
    public float minShake;
    private void Start()
    {
        cameraController = FindObjectOfType<CameraController>();
        InvokeRepeating("Shake", 0.1f, Random.Range(0f, 3f));
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void Shake()
    {
        cameraController.ScreenShake(0.4f, Random.Range(minShake, maxShake));
    }
}
