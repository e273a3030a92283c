/*
 * Speaker side flags; Both is Left|Right (3), and Unknown is zero.
 */
using System;

namespace BririRel.DialogSystem
{

	[Flags]
	public enum ActorSpeakerPosition {
		Unknown = 0,
		Left = 1 << 0,
		Right = 1 << 1,
		Both = 1 << 0 | 1 << 1,
	}
}
