using UnityEngine;

namespace BririRel.DialogSystem
{
	public class DialogActorSpeakerImage : ActorSpeakerImage
	{
		#region Fields

		[SerializeField]
		private Animator hideAnimator;

		#endregion

		#region AdvDialogActorSpeakerImage

		protected override void Awake()
		{
			base.Awake();

			// Clears placeholder children left in the content container.
			foreach(Transform child in content.transform)
			{
				Destroy(child.gameObject);
			}
		}

		public override void SetSpeaker(string speakerId)
		{
			var changedSpeaker = ActorId != speakerId;

			base.SetSpeaker(speakerId);

			// Renaming the instance and rebinding lets hideAnimator, where there is one, bind to the
			// new speaker under the fixed name "ActorSpeaker".
			if (changedSpeaker && (ActorSpeaker != null))
			{
				ActorSpeaker.name = "ActorSpeaker";
				if (hideAnimator != null)
				{
					hideAnimator.Rebind();
				}
			}
		}

		public override void SetSpeaking(bool speaking)
		{
			// A speaker without an Animator skips the hide animation too.
			if (Animator == null)
			{
				return;
			}
			
			// Has specific hide animation.
			if (hideAnimator != null)
			{
				hideAnimator.SetBool("Hidden", !speaking);
			}
			
			// Has standard animation.
			if (Animator.runtimeAnimatorController != null)
			{
				Animator.SetBool("Speaking", speaking);
			}
		}

		#endregion
	}
}
