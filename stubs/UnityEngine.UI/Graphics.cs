// Stand-in for UnityEngine.UI's Graphic, Image, Text, BaseMeshEffect and VertexHelper, and UnityEngine's UIVertex, written from src/'s callers.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Color32 color;
    }
}

namespace UnityEngine.UI
{
    // Nothing is drawn: a Graphic keeps its colour and rect; SetVerticesDirty marks it, and the
    // canvas update of each frame rebuilds a marked one's vertices through its mesh effects.
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        private Color colorValue = Color.white;
        internal bool verticesDirty = true;
        private VertexHelper mesh;

        public virtual Color color { get => colorValue; set { colorValue = value; SetVerticesDirty(); } }
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetVerticesDirty() => verticesDirty = true;
        private protected virtual int QuadCount => 1;

        // QuadCount quads of four vertices (a Text has one a visible character) in the graphic's
        // colour, handed to each mesh effect on the object.
        internal static void RebuildDirty()
        {
            foreach (Graphic g in FindObjectsOfType<Graphic>())
            {
                if (!g.verticesDirty || !g.isActiveAndEnabled || g.rectTransform == null) continue;
                g.verticesDirty = false;
                var vh = new VertexHelper();
                for (int v = 0; v < 4 * g.QuadCount; v++) vh.AddVert(new UIVertex { color = g.color });
                foreach (BaseMeshEffect effect in g.GetComponents<BaseMeshEffect>()) effect.ModifyMesh(vh);
                g.mesh = vh;
            }
        }
    }

    public class Image : Graphic
    {
        private Sprite spriteValue;
        public Sprite sprite { get => spriteValue; set { spriteValue = value; SetVerticesDirty(); } }
    }

    // A legacy UI text: sizes come from the plain text layout (see TextLayout).
    public class Text : Graphic, ILayoutSource
    {
        private string textValue = "";
        public string text { get => textValue; set { textValue = value ?? ""; SetVerticesDirty(); } }
        private protected override int QuadCount => textValue.Count(c => !char.IsWhiteSpace(c));
        private const int FontSize = 14;
        public float preferredHeight => TextLayout.Height(TextLayout.Lay(textValue, FontSize, rectTransform != null ? rectTransform.rect.width : 0f), FontSize);
    }

    public abstract class BaseMeshEffect : MonoBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }

    // A list of UI vertices that a mesh effect reads and rewrites.
    public class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();

        public int currentVertCount => vertices.Count;
        public void AddVert(UIVertex v) => vertices.Add(v);
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = vertices[i];
        public void SetUIVertex(UIVertex vertex, int i) => vertices[i] = vertex;
    }
}
