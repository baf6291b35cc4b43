// Stand-in for TextMeshPro (TMPro): TMP_Text / TextMeshProUGUI hold their text and colour, TMP_InputField
// and TMP_Dropdown hold their values and raise their events when a value is set. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>An InputFieldBase whose OnSubmit raises onSubmit before onEndEdit.</summary>
    public class TMP_InputField : InputFieldBase
    {
        [NonSerialized] public SubmitEvent onSubmit = new SubmitEvent();
        public override void OnSubmit(BaseEventData eventData)
        {
            if (IsInteractable()) onSubmit.Invoke(text);
            base.OnSubmit(eventData);
        }
    }

    public class TMP_Dropdown : DropdownBase<TMP_Text>
    {
        protected override void ShowCaption(TMP_Text caption, string text) => caption.text = text;
    }
}
