/*
 * Slides the main camera vertically to a requested height, easing toward it each frame and
 * snapping there after one second. Each new request stops the running move and starts a new one.
 */
using System.Collections;
using UnityEngine;

public class GemVault : MonoBehaviour
{
    private Camera mainCamera;



    // --ON START--
    private void Start()
    {
        mainCamera = Camera.main;
    }






    // --MOVE CAMERA--
    public void MoveCamera(float positionY)
    {
        // Both calls use the coroutine's name, because StopCoroutine by name only stops coroutines
        // that were started by name.
        StopCoroutine("MoveCameraInum");
        StartCoroutine("MoveCameraInum", positionY);
    }
    private IEnumerator MoveCameraInum(float positionY)
    {
        Vector3 newPosition = new Vector3(mainCamera.transform.position.x,positionY,-10f);
        float timePased = 0;
        // The loop exits only when y matches exactly; the lerp alone keeps getting closer without
        // reaching it, so the snap below is what ends the loop.
        while (positionY != mainCamera.transform.position.y)
        {
            mainCamera.transform.position = Vector3.Lerp(mainCamera.transform.position, newPosition, 6f * Time.deltaTime);

            timePased += Time.deltaTime;
            if (timePased >= 1f)
            {
                // Once a second has passed, this jump makes y equal the target, and the loop check
                // then ends it.
                mainCamera.transform.position = newPosition;
            }
            yield return new WaitForEndOfFrame();
        }
    }
}
