// Stand-in for the UIGradientUtils helper that src/UITextGradient.cs calls (own code, computed from what the caller needs).
using System;

namespace UnityEngine.UI
{
    public static class UIGradientUtils
    {
        // A 2x3 affine map of 2D points: the rotation/scale part plus a translation column.
        public struct Matrix2x3
        {
            public float m00, m01, m02, m10, m11, m12;

            public static Vector2 operator *(Matrix2x3 m, Vector2 p)
                => new Vector2(m.m00 * p.x + m.m01 * p.y + m.m02, m.m10 * p.x + m.m11 * p.y + m.m12);
        }

        // Corners of the unit rect in the order a UI quad lists its four vertices:
        // bottom left, top left, top right, bottom right.
        public static readonly Vector2[] VerticePositions = { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };

        // The unit direction at an angle in degrees, counter-clockwise from +x.
        public static Vector2 RotationDir(float angle)
        {
            double rad = angle * Math.PI / 180.0;
            return new Vector2((float)Math.Cos(rad), (float)Math.Sin(rad));
        }

        // Maps points of rect into the gradient's frame: x runs along dir and y along dir turned a
        // quarter turn counter-clockwise, each scaled so the rect spans exactly 0..1. With dir (1, 0)
        // this is the rect's own normalized position (y 0 at the bottom, 1 at the top).
        public static Matrix2x3 LocalPositionMatrix(Rect rect, Vector2 dir)
        {
            float len = dir.magnitude;
            Vector2 u = len > 0f ? dir / len : new Vector2(1f, 0f);
            var v = new Vector2(-u.y, u.x);
            Vector2 c = rect.center;
            float eu = Math.Abs(rect.width * u.x) + Math.Abs(rect.height * u.y);
            float ev = Math.Abs(rect.width * v.x) + Math.Abs(rect.height * v.y);
            float su = eu > 0f ? 1f / eu : 0f, sv = ev > 0f ? 1f / ev : 0f;
            return new Matrix2x3
            {
                m00 = u.x * su, m01 = u.y * su, m02 = 0.5f - Vector2.Dot(c, u) * su,
                m10 = v.x * sv, m11 = v.y * sv, m12 = 0.5f - Vector2.Dot(c, v) * sv,
            };
        }
    }
}
