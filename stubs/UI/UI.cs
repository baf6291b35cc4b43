// Stand-in for Unity's UnityEngine.UI components (Graphic, Text, Image, Selectable, Button, Toggle, Slider, Dropdown,
// InputField, ScrollRect, layout groups, Outline): they hold their values and raise their events when a value is set or a
// button is clicked or submitted. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material { get => m_Material; set => m_Material = value; }
        /// <summary>The object's RectTransform; added when the object has a plain Transform, as Unity adds it with the graphic.</summary>
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        [SerializeField] float m_FillAmount = 1f;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public struct SpriteState
    {
        public Sprite pressedSprite;
    }

    /// <summary>Base of the controls: interactable, and Select() makes it the current EventSystem's selection.</summary>
    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public SpriteState spriteState;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public virtual bool IsInteractable() => m_Interactable && isActiveAndEnabled;

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }
    }

    /// <summary>onClick is raised by OnSubmit while the button is interactable (and by onClick.Invoke()).</summary>
    public class Button : Selectable, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [NonSerialized] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press() { if (IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    /// <summary>isOn raises onValueChanged when it changes; a submit flips it.</summary>
    public class Toggle : Selectable, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [NonSerialized] public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn = true;
        public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(m_IsOn); } }
        void Flip() { if (IsInteractable()) isOn = !isOn; }
        public virtual void OnSubmit(BaseEventData eventData) => Flip();
    }

    /// <summary>value is clamped to 0..maxValue and raises onValueChanged when it changes.</summary>
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [NonSerialized] public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] float m_MaxValue = 1f, m_Value;

        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; this.value = m_Value; } }
        public virtual float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, Math.Min(0, m_MaxValue), Math.Max(0, m_MaxValue));
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    /// <summary>The part that Dropdown and TMP_Dropdown share: value raises onValueChanged and shows the chosen option's
    /// text in captionText (when one is set).</summary>
    public abstract class DropdownBase<TCaption> : Selectable where TCaption : Graphic
    {
        [Serializable] public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [NonSerialized] public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        public TCaption captionText;
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public int value { get => m_Value; set => Set(value); }
        // Instantiate copies the options list by reference; each dropdown takes its own copy when it wakes.
        protected virtual void Awake() { m_Options = m_Options.ConvertAll(o => new OptionData(o.text, o.image)); }

        void Set(int input)
        {
            int v = Mathf.Clamp(input, 0, Math.Max(0, m_Options.Count - 1));
            if (m_Value == v) return;
            m_Value = v;
            RefreshShownValue();
            onValueChanged.Invoke(m_Value);
        }
        public void RefreshShownValue()
        {
            if (captionText != null) ShowCaption(captionText, m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "");
        }
        public void AddOptions(List<string> list) { foreach (var s in list) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
        protected abstract void ShowCaption(TCaption caption, string text);
    }

    public class Dropdown : DropdownBase<Text>
    {
        protected override void ShowCaption(Text caption, string text) => caption.text = text;
    }

    /// <summary>The part that InputField and TMP_InputField share: text raises onValueChanged when it changes; OnSubmit
    /// raises onEndEdit.</summary>
    public abstract class InputFieldBase : Selectable, ISubmitHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [NonSerialized] public OnChangeEvent onValueChanged = new OnChangeEvent();
        [NonSerialized] public SubmitEvent onEndEdit = new SubmitEvent();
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
        public virtual void OnSubmit(BaseEventData eventData) { if (IsInteractable()) onEndEdit.Invoke(m_Text); }
    }

    public class InputField : InputFieldBase { }

    /// <summary>Holds its scroll position (0..1 each way, clamped); setting the position raises onValueChanged.</summary>
    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [NonSerialized] public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        [SerializeField] Vector2 m_Position = new Vector2(0, 1);
        public Vector2 normalizedPosition
        {
            get => m_Position;
            set
            {
                var v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (v == m_Position) return;
                m_Position = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    /// <summary>Layout groups: enabled only; no layout is computed.</summary>
    public abstract class LayoutGroup : UIBehaviour { }
    public class GridLayoutGroup : LayoutGroup { }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }
    public class Outline : Shadow { }
}
