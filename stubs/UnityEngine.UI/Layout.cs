// Stand-in for UnityEngine.UI's VerticalLayoutGroup, LayoutRebuilder, LayoutUtility and CanvasUpdateRegistry, plus the plain text layout shared by Text and TextMeshProUGUI (written from src/'s callers).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    // A component that reports a preferred height to the layout (texts, layout groups).
    internal interface ILayoutSource { float preferredHeight { get; } }

    // Stacks the active children top down from padding.top, spacing apart: each child spans the
    // width inside the padding and gets its preferred height (its own height when it reports none).
    // Laid out every LateUpdate, when a layout wait asks, and on ForceRebuildLayoutImmediate.
    [RequireComponent(typeof(RectTransform))]
    public class VerticalLayoutGroup : MonoBehaviour, ILayoutSource
    {
        public RectOffset padding = new RectOffset();
        public float spacing;

        private IEnumerable<RectTransform> Children()
            => transform.Cast<Transform>().OfType<RectTransform>().Where(c => c.gameObject.activeSelf);

        public float preferredHeight
        {
            get
            {
                var heights = Children().Select(LayoutUtility.HeightInLayout).ToList();
                return padding.top + padding.bottom + heights.Sum() + spacing * Math.Max(0, heights.Count - 1);
            }
        }

        internal void SetLayout()
        {
            if (!(transform is RectTransform rt)) return;
            float width = rt.rect.width - padding.left - padding.right, y = padding.top;
            foreach (RectTransform c in Children())
            {
                c.anchorMin = c.anchorMax = new Vector2(0f, 1f);
                c.sizeDelta = new Vector2(width, c.sizeDelta.y);
                float h = LayoutUtility.HeightInLayout(c);
                c.sizeDelta = new Vector2(width, h);
                c.anchoredPosition = new Vector2(padding.left + width * c.pivot.x, -y - h * (1f - c.pivot.y));
                y += h + spacing;
            }
        }

        private void LateUpdate() => SetLayout();
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot != null) CanvasUpdateRegistry.Rebuild(layoutRoot.GetComponentsInChildren<VerticalLayoutGroup>());
        }
    }

    public static class LayoutUtility
    {
        // The largest preferred height reported by the element's components (0 when none reports one).
        public static float GetPreferredHeight(RectTransform rect)
        {
            float h = 0f;
            foreach (ILayoutSource s in Sources(rect)) h = Math.Max(h, s.preferredHeight);
            return h;
        }

        internal static float HeightInLayout(RectTransform rect)
            => Sources(rect).Any() ? GetPreferredHeight(rect) : rect.rect.height;

        private static IEnumerable<ILayoutSource> Sources(RectTransform rect)
            => rect.GetComponents<ILayoutSource>().Where(s => !(s is Behaviour b) || b.enabled);
    }

    public static class CanvasUpdateRegistry
    {
        private static bool rebuilding;

        // Asked by coroutines waiting for layout: pending layout is done first, so after the wait the
        // children of every active layout group are in place.
        public static bool IsRebuildingLayout()
        {
            if (!rebuilding) Rebuild(Object.FindObjectsOfType<VerticalLayoutGroup>());
            return rebuilding;
        }

        // Parents first, so a nested group is laid out in the size its parent gave it.
        internal static void Rebuild(IEnumerable<VerticalLayoutGroup> groups)
        {
            if (rebuilding) return;
            rebuilding = true;
            try
            {
                foreach (VerticalLayoutGroup g in groups.Where(g => g != null && g.isActiveAndEnabled).OrderBy(Depth)) g.SetLayout();
            }
            finally { rebuilding = false; }
        }

        private static int Depth(Component c) { int d = 0; for (Transform t = c.transform; t != null; t = t.parent) d++; return d; }
    }

    // The plain text layout: rich-text tags (<...>) take no room, every other character advances
    // half the font size, a line is 1.2 font sizes high. Words (runs between spaces and line
    // breaks, as in the raw text) wrap at the given width (none when 0 or less); '\n' breaks a line.
    internal static class TextLayout
    {
        internal struct Line { public int count, words; public float width; }

        internal static List<Line> Lay(string raw, float fontSize, float wrapWidth)
        {
            var lines = new List<Line>();
            if (string.IsNullOrEmpty(raw)) return lines;
            float advance = fontSize * 0.5f;
            var hidden = new bool[raw.Length];
            for (int i = 0; i < raw.Length; i++)
            {
                if (raw[i] != '<') continue;
                int close = raw.IndexOf('>', i + 1), open = raw.IndexOf('<', i + 1);
                if (close < 0 || (open >= 0 && open < close)) continue;
                for (int k = i; k <= close; k++) hidden[k] = true;
                i = close;
            }
            var line = new Line();
            float trailing = 0f;
            for (int i = 0; i < raw.Length;)
            {
                char ch = raw[i];
                if (ch == ' ' || ch == '\n')
                {
                    if (!hidden[i])
                    {
                        line.count++;
                        if (ch == ' ') trailing += advance;
                        else { lines.Add(line); line = new Line(); trailing = 0f; }
                    }
                    i++;
                    continue;
                }
                int end = i, visible = 0;
                for (; end < raw.Length && raw[end] != ' ' && raw[end] != '\n'; end++) if (!hidden[end]) visible++;
                float w = visible * advance;
                if (wrapWidth > 0f && line.words > 0 && w > 0f && line.width + trailing + w > wrapWidth + 0.001f)
                {
                    lines.Add(line);
                    line = new Line();
                    trailing = 0f;
                }
                line.width += trailing + w;
                trailing = 0f;
                line.count += visible;
                line.words++;
                i = end;
            }
            lines.Add(line);
            return lines;
        }

        internal static float Width(List<Line> lines) => lines.Count == 0 ? 0f : lines.Max(l => l.width);
        internal static float Height(List<Line> lines, float fontSize) => lines.Count * fontSize * 1.2f;
    }
}
