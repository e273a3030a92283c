/*
 * Sub-panel opened over a parent menu: on enable it refreshes navigation and selects its default.
 * Close hands selection back to the parent before deactivating itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.Menu
{
    public class MenuPanel : MonoBehaviour, IMenuPanel
    {
        [SerializeField]
        protected Menu parentMenu;
        [SerializeField]
        protected Selectable defaultSelectable;

        protected virtual void OnEnable()
        {
            UpdateNavigation();
            SetSelectionToDefault();
        }

        public void Close()
        {
            parentMenu.UpdateNavigation();
            parentMenu.SetSelectionToDefault();
            gameObject.SetActive(false);
        }

        public void SetSelectionToDefault()
        {
            // Selection goes through the SkipNonInteractable coroutine rather than happening at
            // once.
            StartCoroutine(SkipNonInteractable.DelaySelect(defaultSelectable));
        }

        public virtual void UpdateNavigation() {}
    }
}
