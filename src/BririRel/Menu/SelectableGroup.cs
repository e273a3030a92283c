/*
 * Makes a selectable stand for a group of child selectables. When the group itself is selected,
 * selection moves on to the first interactable child at the end of the frame. The child list is
 * filled from the hierarchy only when left empty in the inspector, and the group turns
 * non-interactable if no child is found.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

namespace BririRel.Menu
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Selectable), typeof(SkipNonInteractable))]
    public class SelectableGroup : MonoBehaviour, ISelectHandler
    {
        [SerializeField] List<Selectable> childSelectables = new List<Selectable>();

        Selectable DefaultChildSelectable => childSelectables.FirstOrDefault(selectable => selectable.interactable);

        public bool HasActiveChildSelectables => DefaultChildSelectable != null;

        Selectable selectableComponent;

        void OnValidate()
        {
            selectableComponent = GetComponent<Selectable>();
            UpdateChildSelectables();
        }

        void Awake()
        {
            OnValidate();
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (!selectableComponent.interactable)
                return;

            // With no interactable child the target is null, and DelaySelect only logs a warning.
            StartCoroutine(SkipNonInteractable.DelaySelect(DefaultChildSelectable));
        }

        public void UpdateChildSelectables()
        {
            if (childSelectables.Count == 0)
            {
                // GetComponentsInChildren returns this object's own Selectable first, so Skip(1)
                // drops the group itself.
                childSelectables = GetComponentsInChildren<Selectable>().Skip(1).ToList();
                selectableComponent.interactable = childSelectables.Count > 0;
            }
        }
    }
}
