using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Raises one event whether a button is highlighted by mouse or selected by keyboard or controller.
/// </summary>
public class ButtonHighlight : MonoBehaviour ,IPointerEnterHandler, ISelectHandler
{
    public UnityEvent buttonSelectedEvent; //Our UI sound effect and UI animations added here

    //highlight with mouse
    public void OnPointerEnter(PointerEventData eventData)
    {
        ButtonSelected();
        Debug.Log("HIGHLIGHTED");
    }

    //Highliht with keyboard or controller
    public void OnSelect(BaseEventData eventData)
    {
        // Both handlers share ButtonSelected so feedback is identical for every input type.
        ButtonSelected();
        Debug.Log("SELECTED");
    }

    private void ButtonSelected()
    {
        buttonSelectedEvent.Invoke();
    }
}
