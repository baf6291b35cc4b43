// Stand-in for TextMeshPro (TMPro): TMP_Text / TextMeshProUGUI hold their text and colour, TMP_InputField
// and TMP_Dropdown hold their values and raise their events when a value is set. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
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

    /// <summary>text raises onValueChanged when it changes; Select() selects it; onSubmit and onEndEdit are raised by OnSubmit.</summary>
    public class TMP_InputField : Selectable, ISubmitHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [NonSerialized] public OnChangeEvent onValueChanged = new OnChangeEvent();
        [NonSerialized] public SubmitEvent onEndEdit = new SubmitEvent();
        [NonSerialized] public SubmitEvent onSubmit = new SubmitEvent();
        [SerializeField] string m_Text = "";
        public string text
        {
            get => m_Text;
            set
            {
                string v = value ?? "";
                if (m_Text == v) return;
                m_Text = v;
                onValueChanged.Invoke(m_Text);
            }
        }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsInteractable()) return;
            onSubmit.Invoke(m_Text);
            onEndEdit.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : DropdownBase<TMP_Text>
    {
        protected override void ShowCaption(TMP_Text caption, string text) => caption.text = text;
    }
}
