/*
 * Persists input binding overrides as JSON under the PlayerPrefs key "rebinds": they are loaded
 * when this component is enabled and saved when it is disabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.HID;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.UI;

public class RebindSaveLoad : MonoBehaviour
{
    public InputActionAsset actions;

    public void OnEnable()
    {
        var rebinds = PlayerPrefs.GetString("rebinds");

        if(!string.IsNullOrEmpty(rebinds))
        {
            actions.LoadBindingOverridesFromJson(rebinds);
        }
    }

    public void OnDisable()
    {
        var rebinds = actions.SaveBindingOverridesAsJson();
        PlayerPrefs.SetString("rebinds", rebinds);
    }

    public void ResetBindings()
    {
        foreach (var actionMap in actions.actionMaps)
            actionMap.RemoveAllBindingOverrides();
        // Deleting the key stops old overrides from loading, though the next OnDisable saves the
        // now-empty overrides again.
        PlayerPrefs.DeleteKey("rebinds");
    }
}
