/*
 * Four continue-symbol kinds: None, Continue, End and Choice.
 */
namespace BririRel.DialogSystem
{

	public enum ContinueSymbolType {
		None,
		Continue,
		End,
		Choice,
	}
}
