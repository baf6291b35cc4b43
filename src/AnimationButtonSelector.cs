/*
 * Clears the UI event system's current selection, then selects the assigned button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnimationButtonSelector : MonoBehaviour
{
    public Button buttonToSelect;

    public void SelectButton()
    {
        // Clearing first makes selection events fire again even if this button is already
        // selected.
        EventSystem.current.SetSelectedGameObject(null);
        buttonToSelect.Select();
    }
}
