/*
 * On activation, fires the Animator trigger named in animationTriggerOnActivate, if one is set. On
 * deactivation, it can disable the Animator and always moves to positionWhenDeactivated in local
 * space.
 */
using UnityEngine;

namespace BririRel.SwitcherSystem {

	public class ReactionalAnimator : MonoBehaviour, IReactional {

		public Vector3 positionWhenDeactivated;
		public string animationTriggerOnActivate;
		public bool deactivateAnimatorOnDeactivate = true;

		public void Activate() {
			if (!animationTriggerOnActivate.IsNullOrEmpty()) {
				GetComponent<Animator>().SetTrigger(animationTriggerOnActivate);
			}
		}

		public void Deactivate() {
			var animator = GetComponent<Animator>();
			if (deactivateAnimatorOnDeactivate && animator) {
				animator.enabled = false;
			}
			transform.localPosition = positionWhenDeactivated;
		}
	}
}
