// Stand-in for TextMeshPro's texts (TMP_Text, TextMeshProUGUI, TextMeshPro), its font assets and its alignment and
// style enums. Nothing is drawn: text, colour, size, style, alignment and visible characters are kept. A font
// asset knows which characters it has; the default one has those of TextMeshPro's default font (printable ASCII
// and Latin-1).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Left = 513,
        Right = 516,
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
    }

    public class TMP_FontAsset : ScriptableObject
    {
        static TMP_FontAsset defaultAsset;
        readonly HashSet<char> characters = new HashSet<char>();

        internal static TMP_FontAsset Default
        {
            get
            {
                if (defaultAsset != null) return defaultAsset;
                defaultAsset = CreateInstance<TMP_FontAsset>();
                defaultAsset.name = "LiberationSans SDF";
                for (char c = ' '; c <= '~'; c++) defaultAsset.characters.Add(c);
                for (char c = '\u00A0'; c <= '\u00FF'; c++) defaultAsset.characters.Add(c);
                return defaultAsset;
            }
        }

        /// <summary>
        /// Only this font's own characters are checked: searchFallbacks and tryAddCharacter are
        /// ignored, whereas TextMeshPro can search fallback fonts and add characters to a dynamic
        /// font asset.
        /// </summary>
        public bool HasCharacter(char character, bool searchFallbacks = false, bool tryAddCharacter = false) => characters.Contains(character);
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] float m_fontSize = 36;
        [SerializeField] FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] int m_maxVisibleCharacters = 99999;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == value) return;
                m_text = value;
                SetVerticesDirty();
            }
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; SetVerticesDirty(); }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set { m_fontStyle = value; SetVerticesDirty(); }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; SetVerticesDirty(); }
        }

        public int maxVisibleCharacters
        {
            get { return m_maxVisibleCharacters; }
            set { m_maxVisibleCharacters = value; SetVerticesDirty(); }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
