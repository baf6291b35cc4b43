/*
 * Binds one PlayerPrefs integer to a slider or a toggle, writing and saving it on each change.
 * Some keys have side effects: FullScreen sets the window mode, vSync sets the sync interval,
 * CameraZoom updates the in-game camera. Zoom and pixel-perfect switch each other off through the
 * two linked changers.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerPrefsChanger : MonoBehaviour
{
    // Prefs setting reference
    [SerializeField] private string playerPrefsKey;
    [SerializeField] private int startingInt = 0;

    // Choose UI component
    [SerializeField] private Slider slider;
    [SerializeField] private Toggle toggle;

    public PlayerPrefsChanger pixelPerfectChanger;
    public PlayerPrefsChanger cameraZoomChanger;
    
    // Set the pref if it hasn't already been set, then set the appropriate UI element
    private void OnEnable()
    {
        if (playerPrefsKey == null) return;

        if (!PlayerPrefs.HasKey(playerPrefsKey))
        {
            if (slider != null) PlayerPrefs.SetInt(playerPrefsKey, startingInt);
            else if (toggle != null) PlayerPrefs.SetInt(playerPrefsKey, startingInt);
        }
        
        // A slider takes priority when both are assigned. Toggles treat 1 as on and any other
        // value as off.
        if (slider != null) slider.value = PlayerPrefs.GetInt(playerPrefsKey);
        else if (toggle != null)
        {
            toggle.isOn = PlayerPrefs.GetInt(playerPrefsKey) == 1;
            // Turning pixel-perfect on forces the linked zoom slider to 0.
            if (playerPrefsKey == "PixelPerfectCamera" && PlayerPrefs.GetInt(playerPrefsKey) == 1 && cameraZoomChanger)
            {
                cameraZoomChanger.slider.value = 0;
            }
        }
        PlayerPrefs.Save();
    }
    
    // Called from the UI - sets the PlayerPrefs from the settings UI's values
    public void SliderChange()
    {
        PlayerPrefs.SetInt(playerPrefsKey, (int)slider.value);
        PlayerPrefs.Save();

        if (playerPrefsKey == "CameraZoom")
        {
            GameManager.instance.camSizeMode = (int) slider.value;
            // FindObjectOfType returns null when there is no CameraController, and the resulting
            // exception is caught and logged, so the zoom setting is still saved in menus without
            // a game camera.
            try
            {
                FindObjectOfType<CameraController>().UpdateCamMode();
            }
            catch
            {
                Debug.Log("Camera zoom changed but no in-game camera in this scene");
            }

            // Any zoom other than 0 switches the linked pixel-perfect toggle off.
            if (GameManager.instance.camSizeMode != 0 && pixelPerfectChanger)
            {
                pixelPerfectChanger.toggle.isOn = false;
            }
        }
    }

    public void ToggleChange()
    {
        PlayerPrefs.SetInt(playerPrefsKey, toggle.isOn ? 1 : 0);
        PlayerPrefs.Save();

        if (playerPrefsKey == "FullScreen")
        {
            Screen.fullScreenMode = (PlayerPrefs.GetInt(playerPrefsKey) == 1) ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
            return;
        }

        if (playerPrefsKey == "vSync")
        {
            // Chooses the sync interval so the frame rate lands near 60: 240 Hz over 4, 180 over 3
            // and 120 over 2 all give 60, while 144 Hz uses 2 for 72 and 60 Hz uses 1.
            if (PlayerPrefs.GetInt(playerPrefsKey) == 1)
            {
                var temp = Screen.currentResolution;
                if (temp.refreshRate >= 240)
                {
                    QualitySettings.vSyncCount = 4;
                }
                else if (temp.refreshRate >= 180)
                {
                    QualitySettings.vSyncCount = 3;
                }
                else if (temp.refreshRate >= 120)
                {
                    QualitySettings.vSyncCount = 2;
                }
                else
                {
                    QualitySettings.vSyncCount = 1;
                }
            }
            else
            {
                QualitySettings.vSyncCount = 0;
            }
            
            
            return;
        }

        if (playerPrefsKey == "PixelPerfectCamera" && PlayerPrefs.GetInt(playerPrefsKey) == 1 && cameraZoomChanger)
        {
            cameraZoomChanger.slider.value = 0;
        }
    }
}
