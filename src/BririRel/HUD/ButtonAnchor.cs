/*
 * Serializable pair that ties a ControlButton to an Orientation.
 */
using UnityEngine;

namespace BririRel.HUD
{
    [System.Serializable]
    public struct ButtonAnchor
    {
        public Orientation orientation;
        public ControlButton button;
    }
}
