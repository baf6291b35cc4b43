// Stand-in for Febucci's Text Animator: TextAnimator (holds the shown text, raises the events its <?name> tags name)
// and TextAnimatorPlayer (the typewriter: shows the text over frames, then raises onTextShowed).
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Febucci.UI
{
    /// <summary>The text of a TextMeshProUGUI on the same object (if any), without its event tags, and the events
    /// found in them. An event tag &lt;?name&gt; raises onEvent("name") when the typewriter reaches its place.</summary>
    public class TextAnimator : MonoBehaviour
    {
        public event Action<string> onEvent;

        [NonSerialized] internal readonly List<(int at, string message)> events = new List<(int, string)>();
        [NonSerialized] internal int nextEvent;
        [NonSerialized] string shown = "";
        [NonSerialized] internal int visible;

        /// <summary>The text without event tags.</summary>
        public string text => shown;

        internal TextMeshProUGUI Tmp => GetComponent<TextMeshProUGUI>();

        /// <summary>Takes a new text: strips its &lt;?...&gt; tags, noting where each stood, and hides all characters.</summary>
        internal void SetText(string raw)
        {
            raw ??= "";
            events.Clear(); nextEvent = 0; visible = 0;
            var sb = new StringBuilder();
            for (int i = 0; i < raw.Length; i++)
            {
                int close;
                if (raw[i] == '<' && i + 1 < raw.Length && raw[i + 1] == '?' && (close = raw.IndexOf('>', i)) > 0)
                {
                    events.Add((sb.Length, raw.Substring(i + 2, close - i - 2)));
                    i = close;
                }
                else sb.Append(raw[i]);
            }
            shown = sb.ToString();
            var tmp = Tmp;
            if (tmp != null) tmp.text = shown;
        }

        /// <summary>Raises the events whose tag stood before the next hidden character.</summary>
        internal void RaiseReachedEvents()
        {
            while (nextEvent < events.Count && events[nextEvent].at <= visible)
                onEvent?.Invoke(events[nextEvent++].message);
        }
    }

    /// <summary>The typewriter. Text set on the object's TextMeshProUGUI (by any script) or given to ShowText is
    /// shown charactersPerSecond x the typewriter speed, in unscaled time.</summary>
    public class TextAnimatorPlayer : Core.TAnimPlayerBase { }
}

namespace Febucci.UI.Core
{
    public class TAnimPlayerBase : MonoBehaviour
    {
        public bool useTypewriter = true;
        public float charactersPerSecond = 120f;
        public UnityEvent onTypewriterStart = new UnityEvent();
        public UnityEvent<char> onCharacterVisible = new UnityEvent<char>();
        public UnityEvent onTextShowed = new UnityEvent();

        [NonSerialized] TextAnimator animator;
        [NonSerialized] float speed = 1f;
        [NonSerialized] float progress;
        [NonSerialized] bool typing;
        [NonSerialized] string seenTmpText;

        public TextAnimator textAnimator
        {
            get
            {
                if (animator == null) animator = GetComponent<TextAnimator>() ?? gameObject.AddComponent<TextAnimator>();
                return animator;
            }
        }

        public void SetTypewriterSpeed(float value) => speed = Mathf.Max(0.001f, value);

        public void ShowText(string text)
        {
            var anim = textAnimator;
            anim.SetText(text);
            seenTmpText = anim.Tmp?.text;
            progress = 0;
            typing = true;
            onTypewriterStart.Invoke();
            if (!useTypewriter) SkipTypewriter();
            else Advance(0);
        }

        /// <summary>Shows the rest of the text at once, raising what is left of its events.</summary>
        public void SkipTypewriter()
        {
            if (!typing) return;
            Advance(float.PositiveInfinity);
        }

        void Update()
        {
            var tmp = textAnimator.Tmp;
            if (tmp != null && (tmp.text ?? "") != (seenTmpText ?? "")) ShowText(tmp.text);
            else if (typing) Advance(charactersPerSecond * speed * Time.unscaledDeltaTime);
        }

        void Advance(float characters)
        {
            var anim = textAnimator;
            progress += characters;
            string text = anim.text;
            while (typing && anim.visible < text.Length && anim.visible < progress)
            {
                anim.RaiseReachedEvents();
                if (!typing || anim.text != text) return; // an event handler gave a new text
                onCharacterVisible.Invoke(text[anim.visible]);
                anim.visible++;
            }
            anim.RaiseReachedEvents();
            if (typing && anim.text == text && anim.visible >= text.Length)
            {
                typing = false;
                onTextShowed.Invoke();
            }
        }
    }
}
