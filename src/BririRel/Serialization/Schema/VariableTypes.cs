/*
 * State variable kinds; Reactor and Switcher act only on Counter, Flag and Value.
 */
namespace BririRel.Serialization.Schema {
	public enum VariableTypes {
		Unknown,
		Counter,
		Flag,
		Value,
	}
}
