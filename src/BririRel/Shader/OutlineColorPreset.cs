/*
 * Outline color presets: none, interactable or actor.
 */
using UnityEngine;

namespace BririRel.Shader
{
    public enum OutlineColorPreset
    {
        None,
        Interactable,
        Actor
    }
}
