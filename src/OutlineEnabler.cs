/*
 * Shows the outline sprite in white while the pointer is over this object or it is the selected UI
 * element, and hides it with a fully transparent color on exit or deselect.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OutlineEnabler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public SpriteRenderer outline;

    public void OnPointerEnter(PointerEventData eventData)
    {
        outline.color = Color.white;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        outline.color = new Color(0, 0, 0, 0);
    }

    public void OnSelect(BaseEventData eventData)
    {
        outline.color = Color.white;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        outline.color = new Color(0, 0, 0, 0);
    }
}
