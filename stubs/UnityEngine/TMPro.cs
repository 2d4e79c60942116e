// Stand-in for the TextMesh Pro package: texts that keep their state and measure themselves plainly
// (a character is 0.55 font sizes wide, a line 1.2 font sizes high, words wrap at the rect's width),
// an input field and a dropdown that keep their values and fire their events. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Markup tags are stripped before measuring, and textInfo, isTextOverflowing, ForceMeshUpdate
    /// and GetPreferredValues all share one line-breaking helper, so a change to CharWidth or
    /// LineHeight moves all of them at once.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514,
        MidlineLeft = 4097,
    }

    public class TMP_FontAsset : UnityEngine.Object { }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private const float CharWidth = 0.55f;
        private const float LineHeight = 1.2f;

        private string m_text = string.Empty;
        private float m_fontSize = 36f;
        private float m_fontSizeMin = 18f;
        private float m_fontSizeMax = 72f;
        private bool m_enableAutoSizing;
        private bool m_enableWordWrapping = true;
        private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        private TMP_FontAsset m_fontAsset;
        private Material m_sharedMaterial;

        public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public float fontSizeMin { get { return m_fontSizeMin; } set { m_fontSizeMin = value; } }
        public float fontSizeMax { get { return m_fontSizeMax; } set { m_fontSizeMax = value; } }
        public bool enableAutoSizing { get { return m_enableAutoSizing; } set { m_enableAutoSizing = value; } }
        public bool enableWordWrapping { get { return m_enableWordWrapping; } set { m_enableWordWrapping = value; } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
        public TMP_FontAsset font { get { return m_fontAsset; } set { m_fontAsset = value; } }
        public Material fontSharedMaterial { get { return m_sharedMaterial; } set { m_sharedMaterial = value; } }

        public TMP_TextInfo textInfo
        {
            get
            {
                // A new object is built on every read, holding only these two counts; TextMesh Pro
                // keeps one TMP_TextInfo per text and fills it with per-character and per-line
                // data when the mesh is generated.
                string plain = Plain(m_text);
                return new TMP_TextInfo
                {
                    characterCount = plain.Count(c => !char.IsWhiteSpace(c)),
                    lineCount = plain.Length == 0 ? 0 : LineLengths(plain, m_enableWordWrapping ? RectWidth : float.PositiveInfinity, m_fontSize).Count
                };
            }
        }

        /// <summary>True when the text at its font size needs more room than the rect gives.</summary>
        public bool isTextOverflowing
        {
            get
            {
                if (m_fontSize <= 0f || Plain(m_text).Length == 0) return false;
                Vector2 size = Measure(m_text, m_enableWordWrapping ? RectWidth : float.PositiveInfinity, m_fontSize);
                Rect r = rectTransform.rect;
                return size.y > r.height + 0.01f || (!m_enableWordWrapping && size.x > r.width + 0.01f);
            }
        }

        /// <summary>Applies auto sizing: the largest size between fontSizeMin and fontSizeMax, in whole steps, that fits.</summary>
        public void ForceMeshUpdate()
        {
            // With auto sizing off this returns at once and rebuilds nothing, while TextMesh Pro
            // regenerates the mesh and textInfo on every call; its auto sizing can also settle on
            // fractional sizes.
            if (!m_enableAutoSizing) return;
            m_fontSize = m_fontSizeMax;
            while (m_fontSize - 1f >= m_fontSizeMin && isTextOverflowing) m_fontSize -= 1f;
        }

        public Vector2 GetPreferredValues()
        {
            Vector2 unwrapped = Measure(m_text, float.PositiveInfinity, m_fontSize);
            Vector2 wrapped = Measure(m_text, m_enableWordWrapping ? RectWidth : float.PositiveInfinity, m_fontSize);
            return new Vector2(unwrapped.x, wrapped.y);
        }

        public Vector2 GetPreferredValues(string text) { return Measure(text, float.PositiveInfinity, m_fontSize); }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            return Measure(text, m_enableWordWrapping ? width : float.PositiveInfinity, m_fontSize);
        }

        private float RectWidth { get { return rectTransform != null ? rectTransform.rect.width : float.PositiveInfinity; } }

        private static string Plain(string text) { return Regex.Replace(text ?? string.Empty, "<[^>]*>", string.Empty); }

        private static Vector2 Measure(string text, float width, float size)
        {
            string plain = Plain(text);
            if (plain.Length == 0) return Vector2.zero;
            List<int> lines = LineLengths(plain, width, size);
            return new Vector2(lines.Max() * CharWidth * size, lines.Count * LineHeight * size);
        }

        // Characters per line: paragraphs split at new lines, words wrapped when width is finite.
        private static List<int> LineLengths(string plain, float width, float size)
        {
            int perLine = float.IsInfinity(width) || size <= 0f ? int.MaxValue : Math.Max(1, (int)(width / (CharWidth * size)));
            var lines = new List<int>();
            foreach (string paragraph in plain.Replace("\r", string.Empty).Split('\n'))
            {
                int length = 0;
                foreach (string word in paragraph.Split(' '))
                {
                    if (length == 0) length = word.Length;
                    else if (length + 1 + word.Length <= perLine) length += 1 + word.Length;
                    else { lines.Add(length); length = word.Length; }
                    while (length > perLine) { lines.Add(perLine); length -= perLine; }
                }
                lines.Add(length);
            }
            return lines;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        private string m_Text = string.Empty;
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        /// <summary>
        /// Nothing here invokes onEndEdit, since the field is never edited or deselected; in
        /// TextMesh Pro it fires when editing ends.
        /// </summary>
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            private string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get { return m_Text; } set { m_Text = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public int value
        {
            get { return m_Value; }
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(0, m_Options.Count - 1));
                if (m_Value == v) return;
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); }
        public void AddOptions(List<string> options) { m_Options.AddRange(options.Select(o => new OptionData(o))); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
    }
}
