/*
 * Dialog panel flags; Dialog uses all three panels, and DialogBattle omits the selection panel.
 */
using System;

namespace BririRel.DialogSystem
{

	[Flags]
	public enum DialogSection {
		None = 0,
		SpeakerPanel = 1 << 0,
		DialogPanel = 1 << 1,
		SelectionPanel = 1 << 2,
		Dialog = SpeakerPanel | DialogPanel | SelectionPanel,
		DialogBattle = SpeakerPanel | DialogPanel,
	}
}
