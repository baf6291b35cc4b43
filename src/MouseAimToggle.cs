/*
 * Keeps a UI toggle in step with the saved mouse-aim flag: the flag is flipped or reset on the
 * save object first, and the toggle is then set from it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MouseAimToggle : MonoBehaviour
{
    public Toggle mouseToggle;

    private void Start()
    {
        mouseToggle.isOn = GameManager.instance.saveLoad.mouseAimEnabled;
    }

    public void MouseToggleClick()
    {
        GameManager.instance.saveLoad.mouseAimEnabled = !GameManager.instance.saveLoad.mouseAimEnabled;
        mouseToggle.isOn = GameManager.instance.saveLoad.mouseAimEnabled;
    }

    public void MouseToggleReset()
    {
        GameManager.instance.saveLoad.mouseAimEnabled = true;
        mouseToggle.isOn = GameManager.instance.saveLoad.mouseAimEnabled;
    }
}
