/*
 * Base for menus: on enable it rebuilds navigation and selects the default button. It restores
 * that selection when movement input arrives with nothing selected, and clears the selection on
 * disable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BririRel.Menu
{
    public abstract class Menu : MonoBehaviour, IMenuPanel
    {
        [SerializeField]
        protected Button defaultButton;

        public abstract void UpdateNavigation();

        protected virtual void Update()
        {
            if (Mathf.Abs(Input.GetAxisRaw("Vertical")) > 0.01 || Mathf.Abs(Input.GetAxisRaw("Horizontal")) > 0.01)
            {
                if (EventSystem.current.currentSelectedGameObject == null)
                    SetSelectionToDefault();
            }
        }

        protected virtual void OnEnable()
        {
            UpdateNavigation();
            SetSelectionToDefault();
        }

        protected virtual void OnDisable()
        {
            // Checked because EventSystem.current is null when no event system is active.
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }

        public virtual void SetSelectionToDefault()
        {
            defaultButton.Select();
        }
    }
}
