// Stand-in for UnityEngine's RectTransform, Canvas and CanvasGroup (plain engine replacement, written from src/'s callers).
namespace UnityEngine
{
    // The rect of a UI element. The stored state is the CORE Transform's localPosition plus anchors,
    // pivot and sizeDelta; anchoredPosition is derived from localPosition and the parent's rect, so
    // moving the transform (Translate, position) and reading anchoredPosition agree.
    public class RectTransform : Transform
    {
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f), anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f), sizeDeltaValue = new Vector2(100f, 100f);

        // Setting anchors or pivot keeps anchoredPosition and sizeDelta, as scripts see in Unity.
        public Vector2 anchorMin { get => anchorMinValue; set { Vector2 a = anchoredPosition; anchorMinValue = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get => anchorMaxValue; set { Vector2 a = anchoredPosition; anchorMaxValue = value; anchoredPosition = a; } }
        public Vector2 pivot { get => pivotValue; set { Vector2 a = anchoredPosition; pivotValue = value; anchoredPosition = a; } }
        public Vector2 sizeDelta { get => sizeDeltaValue; set => sizeDeltaValue = value; }

        private Rect ParentRect => parent is RectTransform p ? p.rect : Rect.zero;

        // The point of the parent's rect the pivot is measured from: the anchor point, or for
        // stretched anchors the point at the pivot's fraction between them.
        private Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 f = anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue);
                return new Vector2(pr.x + pr.width * f.x, pr.y + pr.height * f.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set { Vector2 p = AnchorReference + value; localPosition = new Vector3(p.x, p.y, localPosition.z); }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = pr.width * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x;
                float h = pr.height * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y;
                return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
            }
        }

        // Offsets of the lower left and upper right corners from their anchors.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDeltaValue, pivotValue);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDeltaValue -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivotValue);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue);
            set
            {
                Vector2 d = value - offsetMax;
                sizeDeltaValue += d;
                anchoredPosition += Vector2.Scale(d, pivotValue);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        private float alphaValue = 1f;
        public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
        public bool blocksRaycasts { get; set; } = true;
    }
}
