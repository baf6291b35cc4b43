/*
 * Hides this canvas once at Start when the game manager's isCanvasHidden flag is set, turning it
 * off and moving it far away, and otherwise restores its starting position.
 */
using UnityEngine;

public class HideCanvas : MonoBehaviour
{
    Canvas canvas;
    RectTransform rect;
    Vector3 basePosition;
    void Start()
    {
        canvas = GetComponent<Canvas>();
        rect = GetComponent<RectTransform>();
        basePosition = rect.position;
        CheckIfHidden();
    }

    void Update()
    {

    }

    void CheckIfHidden()
    {
        canvas.enabled = !GameManager.instance.isCanvasHidden;

        if (GameManager.instance.isCanvasHidden)
        {
            rect.position = new Vector3(50000, 50000);
        }
        else
        {
            rect.position = basePosition;
        }
    }
}
