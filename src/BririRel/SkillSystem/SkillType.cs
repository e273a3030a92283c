/*
 * Skill kinds; Empathy, at 4, has no ActionType counterpart.
 */
namespace BririRel.SkillSystem {
	public enum SkillType {
		Undefined,
		Anger,
		Charm,
		Cry,
		Empathy,
		Intimidate,
		Motivate,
		Cool,
		Silence,
	}
}
