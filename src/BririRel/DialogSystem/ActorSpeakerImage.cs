/*
 * Shows one speaker prefab at a time as a child of content, picked by speaker id from
 * UIResourceManager's ActorSpeakerPrefabs, and drives its Animator's Speaking bool. SetSpeaker
 * swaps the instance only when the id changes, and turning Show off removes the current speaker.
 */
using UnityEngine;

namespace BririRel.DialogSystem
{
	public abstract class ActorSpeakerImage : MonoBehaviour
	{
		#region Fields

		[SerializeField] protected GameObject content;

		[SerializeField] protected bool show = true;

		#endregion

		#region Properties

		protected GameObject ActorSpeaker { get; set; }

		protected Animator Animator { get; set; }

		public string ActorId { get; set; }

		public bool Show
		{
			get { return this.show; }
			set
			{
				this.show = value;

				if (!this.show)
				{
					this.RemoveSpeaker();
				}
			}
		}

		#endregion

		#region Methods

		protected virtual void Awake()
		{
			// Runs the setter on the serialized value, so a component saved with show off starts
			// with no speaker.
			this.Show = this.show;
		}

		public virtual void SetSpeaker(string speakerId)
		{
			if (!Show)
			{
				return;
			}
			
			if (!speakerId.Equals(this.ActorId))
			{
				var actorSpeaker = HUD.UIResourceManager.Instance.ActorSpeakerPrefabs.ContainsKey(speakerId)
					? HUD.UIResourceManager.Instance.ActorSpeakerPrefabs[speakerId]
					: null;

				if (this.ActorSpeaker != null)
				{
					DestroyImmediate(this.ActorSpeaker);
				}

				if (actorSpeaker == null)
				{
					Debug.LogError($"No ActorSpeaker found for {speakerId}!");
					this.ActorSpeaker = null;
					this.Animator = null;
				}
				else
				{
					this.ActorSpeaker = Instantiate(actorSpeaker, this.content.transform);
					this.Animator = FindAnimatorInActorSpeaker(this.ActorSpeaker);
				}

				// The id is stored even when no prefab was found, so later calls with the same id
				// skip the lookup and do not log again.
				this.ActorId = speakerId;
			}
		}

		public virtual void RemoveSpeaker()
		{
			Destroy(this.ActorSpeaker);

			this.ActorSpeaker = null;
			this.Animator = null;
			this.ActorId = null;
		}

		public virtual void SetSpeaking(bool speaking)
		{
			if (this.Animator == null)
			{
				return;
			}
			
			this.Animator.SetBool("Speaking", speaking);
		}

		protected static Animator FindAnimatorInActorSpeaker(GameObject actorSpeaker)
		{
			// Checks the root object first, then its children; if neither has an Animator it logs
			// and returns null, which SetSpeaking then ignores.
			if (!actorSpeaker.TryGetComponent(out Animator component))
			{
				component = actorSpeaker.GetComponentInChildren<Animator>();

				if (component == null)
				{
					Debug.LogError("Can't find animator!");
				}
			}

			return component;
		}

		#endregion
	}
}
