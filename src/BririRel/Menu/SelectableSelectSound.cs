/*
 * Plays the menu select sound when an interactable selectable gets selected while a directional
 * axis is held past 0.01. Selection without directional input stays silent.
 */
using BririRel.Audio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BririRel.Menu
{
    [RequireComponent(typeof(Selectable))]
    public class SelectableSelectSound : MonoBehaviour, ISelectHandler
    {
        Selectable selectable;

        void Awake()
        {
            selectable = GetComponent<Selectable>();
        }

        /// <summary>
        /// Called when the object becomes selected.
        /// </summary>
        public void OnSelect(BaseEventData evData)
        {
            if (!selectable.interactable) return;

            if (Mathf.Abs(Input.GetAxisRaw("Vertical")) > 0.01f || Mathf.Abs(Input.GetAxisRaw("Horizontal")) > 0.01f)
                AudioManager.Instance.Play("menu_button_select");
        }
    }
}
