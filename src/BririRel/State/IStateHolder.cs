/*
 * Reads and writes flags, counters and strings by identifier; counters are set through an
 * int-to-int change function.
 */
using System;

namespace BririRel.State
{

	public interface IStateHolder
	{
		bool GetFlagValue(string identifier);
		bool SetFlagValue(string identifier, bool value);
		
		int GetCounterValue(string identifier);
		int SetCounterValue(string identifier, Func<int, int> counterChange);

		string GetStringValue(string identifier);
		string SetStringValue(string identifier, string value);
	}
}
