/*
 * Each access fetches the first child's Interactable and this object's Switcher; also runs in edit
 * mode.
 */
using BririRel.Interactable;
using UnityEngine;

namespace BririRel.SwitcherSystem {

	[ExecuteInEditMode]
	public class ItemSwitcher : MonoBehaviour {

		private Interactable.Interactable Item => transform.GetChild(0).GetComponent<Interactable.Interactable>();

		private Switcher Switcher => GetComponent<Switcher>();
	}
}
