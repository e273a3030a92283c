/*
 * Links hover to selection: a pointer entering this interactable selectable makes it the selected
 * object, and deselecting it sends it a pointer-exit so its hover highlight is dropped.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BririRel.Menu
{
    [RequireComponent(typeof(Selectable))]
    public class ButtonHighlightFix : MonoBehaviour, IPointerEnterHandler, IDeselectHandler
    {
        private Selectable buttonComponent;

        private void Start()
        {
            buttonComponent = GetComponent<Selectable>();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!buttonComponent.interactable)
                return;
            // Skips while the event system is already changing selection, because a nested
            // SetSelectedGameObject call is refused there.
            if (EventSystem.current.alreadySelecting)
                return;

            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (!buttonComponent.interactable)
                return;

            GetComponent<Selectable>().OnPointerExit(null);
        }
    }
}
