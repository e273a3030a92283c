/*
 * A speaker image for battles that clears its content's children once on `Awake` and plays skill
 * animations by name.
 */
using UnityEngine;
using BririRel.DialogSystem;
using BririRel.SkillSystem;

namespace BririRel.DialogBattle
{
    public class BattleActorSpeakerImage : ActorSpeakerImage
    {
        protected override void Awake()
        {
            base.Awake();
            // Runs after `base.Awake`, so the content's children at that point are destroyed.
            foreach (Transform child in this.content.transform)
            {
                Destroy(child.gameObject);
            }
        }

        public void SetSkillAnimation(SkillType skillType)
        {
            if (ActorSpeaker == null)
            {
                return;
            }
            // The trigger name is the enum member's name, so the animator needs a trigger with
            // exactly that name.
            this.Animator.SetTrigger(skillType.ToString());
        }
    }
}
