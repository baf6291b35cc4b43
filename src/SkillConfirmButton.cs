/*
 * Keeps a UI button over a world-space target by converting the target's position to screen
 * coordinates each frame, either snapping or easing toward it. On start it registers itself with
 * the GameManager and hides itself until something activates it.
 */
using UnityEngine;

public class SkillConfirmButton : MonoBehaviour
{
    public GameObject target;
    public RectTransform rectTransform;
    public bool dontLerp;

    private void Start()
    {
        GameManager.instance.skillCOnfirmButton = this;
        // Start runs only on first activation, so the object registers itself before it is hidden.
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // Snapping on enable stops the eased movement in Update from sliding in from the button's
        // previous spot.
        if(target != null)
        {
            // Convert the object's position to screen space
            Vector3 screenPosition = Camera.main.WorldToScreenPoint(target.transform.position);

            // Set the Sprite position on the Canvas
            rectTransform.position = screenPosition;
        }
    }

    private void Update()
    {
        if (target != null)
        {
            Vector3 screenPosition = Camera.main.WorldToScreenPoint(target.transform.position);

            if (dontLerp)
            {
                rectTransform.position = screenPosition;
            }
            else
            {
                // The factor 10 * deltaTime closes about a sixth of the gap per frame at 60 fps.
                rectTransform.position = Vector3.Lerp(rectTransform.position, screenPosition, 10f * Time.deltaTime);
            }
        }
    }
}
