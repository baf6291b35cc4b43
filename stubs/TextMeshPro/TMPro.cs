// Stand-in for TextMeshPro (TMPro): TMP_Text / TextMeshProUGUI hold their text and colour, TMP_InputField
// and TMP_Dropdown hold their values and raise their events when a value is set. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
    }

    /// <summary>Text with rich-text tags. For a typewriter: maxVisibleCharacters is held, textInfo.characterCount counts the
    /// characters without the tags.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        public int maxVisibleCharacters = 99999;
        [NonSerialized] TMP_TextInfo info;

        public virtual string text
        {
            get => m_text;
            set { m_text = value ?? ""; info = null; }
        }
        public TMP_TextInfo textInfo => info ??= new TMP_TextInfo { characterCount = GetParsedText().Length };
        public void ForceMeshUpdate() { info = null; _ = textInfo; }
        /// <summary>The text without its rich-text tags (&lt;...&gt;).</summary>
        public string GetParsedText()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < m_text.Length; i++)
            {
                int close = m_text[i] == '<' ? m_text.IndexOf('>', i + 1) : -1;
                if (close > i + 1 && m_text[i + 1] != ' ') { i = close; continue; }
                sb.Append(m_text[i]);
            }
            return sb.ToString();
        }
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
        public void ActivateInputField() => Select();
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
