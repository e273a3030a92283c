/*
 * Player action kinds; every name shared with SkillType has the same number.
 */
namespace BririRel.SkillSystem
{

	public enum ActionType {
		Undefined,
		Anger,
		Charm,
		Cry,
		Intimidate = SkillType.Intimidate,
		Motivate,
		Cool,
		Silence,
		Take,
		Look,
		Interact,
		Item,
	}
}
