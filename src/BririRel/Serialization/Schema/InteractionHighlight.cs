/*
 * Highlight flags; the Important combinations add bit 4 to Dialog (1→5) or to Choice (2→6).
 */
using System;

namespace BririRel.Serialization.Schema
{

    [Flags]
    public enum InteractionHighlight
    {
        None = 0,
        Dialog = 1,
        Choice  = 1 << 1,
        Important = 1 << 2,
        ImportantDialog = Important | Dialog,
        ImportantChoice = Important | Choice
    }
}
