using UnityEngine;

namespace BririRel
{
    // ReSharper disable once CheckNamespace
    /// <summary>
    /// Helper class that provides convenience extension methods for <see cref="RectTransform"/>
    /// </summary>
    public static class RectTransformExtensions
    {
        /// <summary>
        /// Sets the left side of the rectTransform. This is different from setting the offsetMin-x-value, due to that offsetMin is bottom left
        /// </summary>
        /// <param name="rt">the rectTransform containiung the rect transform</param>
        /// <param name="left">the desired offset from left side</param>
        public static void SetLeft(this RectTransform rt, float left)
        {
            // A positive offsetMin.x moves the left edge inward, so no negation is needed. The y
            // offset is kept.
            rt.offsetMin = new Vector2(left, rt.offsetMin.y);
        }

        /// <summary>
        /// Sets the right side of the rectTransform. This is different from setting the offsetMax-x-value, due to that offsetMax is top right
        /// </summary>
        /// <param name="rt">the rectTransform containiung the rect transform</param>
        /// <param name="right">the desired offset from right side</param>
        public static void SetRight(this RectTransform rt, float right)
        {
            // A positive offsetMax.x moves the right edge outward, so the inset is negated:
            // SetRight(10) gives -10.
            rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
        }

        /// <summary>
        /// Sets the top side of the rectTransform, actually just convenience to instead of setting the offsetMax-y-value
        /// </summary>
        /// <param name="rt">the rectTransform containiung the rect transform</param>
        /// <param name="top">the desired offset from top</param>
        public static void SetTop(this RectTransform rt, float top)
        {
            // Negated for the same reason as SetRight: SetTop(5) puts the top edge 5 units below
            // its anchor.
            rt.offsetMax = new Vector2(rt.offsetMax.x, -top);
        }

        /// <summary>
        /// Sets the bottom side of the rectTransform, actually just convenience to instead of setting the offsetMin-y-value
        /// </summary>
        /// <param name="rt">the rectTransform containiung the rect transform</param>
        /// <param name="bottom">the desired offset from bottom</param>
        public static void SetBottom(this RectTransform rt, float bottom)
        {
            // A positive offsetMin.y raises the bottom edge. The x offset is kept.
            rt.offsetMin = new Vector2(rt.offsetMin.x, bottom);
        }

    }
}
