/*
 * Maps each outline color preset to a fixed Color through an extension method.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BririRel.Shader
{
    public static class OutlineColorExtension
    {
        private static readonly Dictionary<OutlineColorPreset, Color> colors = new Dictionary<OutlineColorPreset, Color>
        {
            {OutlineColorPreset.Interactable, new Color(1f, 0.3388564f, 0.2641509f)},
            {OutlineColorPreset.Actor, new Color(0f, 0.6901961f, 1.568627f)}
        };

        public static Color Resolve(this OutlineColorPreset preset)
        {
            // Indexes the dictionary directly, so a preset without an entry throws
            // KeyNotFoundException.
            return colors[preset];
        }
    }
}
