// Stand-in for TextMesh Pro's TextMeshProUGUI, TMP_TextInfo and TMP_LineInfo, with a plain line layout (written from src/'s callers).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_LineInfo
    {
        // Characters count the visible text (tags left out), spaces and line breaks included.
        public int characterCount, wordCount;
    }

    public class TMP_TextInfo
    {
        public int lineCount;
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
    }

    // Lines come from TextLayout: the text without its rich-text tags, wrapped at the rect's width
    // with half the font size per character and 1.2 font sizes per line; '\n' breaks a line.
    public class TextMeshProUGUI : Graphic, ILayoutSource
    {
        private string textValue = "";

        public string text { get => textValue; set { textValue = value ?? ""; SetVerticesDirty(); } }
        public void SetText(string sourceText) => text = sourceText;
        public float fontSize { get; set; } = 36f;

        private float WrapWidth => rectTransform != null ? rectTransform.rect.width : 0f;

        // Always the layout of the current text and rect.
        public TMP_TextInfo textInfo
        {
            get
            {
                List<TextLayout.Line> lines = TextLayout.Lay(textValue, fontSize, WrapWidth);
                var info = new TMP_TextInfo { lineCount = lines.Count, lineInfo = new TMP_LineInfo[lines.Count] };
                for (int i = 0; i < lines.Count; i++)
                    info.lineInfo[i] = new TMP_LineInfo { characterCount = lines[i].count, wordCount = lines[i].words };
                return info;
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => verticesDirty = false;

        // Width unwrapped (widest line); height wrapped at the rect's width.
        public float preferredWidth => TextLayout.Width(TextLayout.Lay(textValue, fontSize, 0f));
        public float preferredHeight => TextLayout.Height(TextLayout.Lay(textValue, fontSize, WrapWidth), fontSize);
    }
}
