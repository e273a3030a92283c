/*
 * Mesh effect that multiplies each UI vertex color by a gradient from m_color2 to m_color1, along
 * a direction rotated by m_angle.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[AddComponentMenu("UI/Effects/Text Gradient")]
public class UITextGradient : BaseMeshEffect
{
    public Color m_color1 = Color.white;
    public Color m_color2 = Color.white;
    [Range(-180, 180)] public float m_angle = 0;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!enabled)
            return;

		var dir = UIGradientUtils.RotationDir(m_angle);
		var localPositionMatrix = UIGradientUtils.LocalPositionMatrix(new Rect(0, 0, 1, 1), dir);
		
		var vertex = new UIVertex();
		for (int i=0;i<vh.currentVertCount;i++) {
			vh.PopulateUIVertex(ref vertex, i);
			
			// Each vertex takes its gradient position from its index within a group of four, not
			// from its real position, so every quad is tinted the same way.
			var position = UIGradientUtils.VerticePositions[i%4];
			var localPosition = localPositionMatrix * position;
			
			// The gradient multiplies the vertex's existing color, so the original text color
			// still shows through.
			vertex.color *= Color.Lerp(m_color2, m_color1, localPosition.y);
			vh.SetUIVertex(vertex, i);
		}
    }
}
