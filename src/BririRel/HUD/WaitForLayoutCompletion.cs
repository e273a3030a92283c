/*
 * Keeps a coroutine waiting while Unity UI's canvas registry is rebuilding layout.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.HUD {
    public class WaitForLayoutCompletion : CustomYieldInstruction {
        public override bool keepWaiting => CanvasUpdateRegistry.IsRebuildingLayout();
    }
}
