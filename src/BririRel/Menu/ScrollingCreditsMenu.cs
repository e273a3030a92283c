/*
 * Menu panel for the credits. When enabled, it puts selection on defaultSelectable at the end of
 * the frame. Close returns to the main menu and is used both by the Pause button and by the end of
 * scrolling.
 */
using UnityEngine;
using UnityEngine.UI;
using BririRel.SceneChange;

namespace BririRel.Menu
{
    public class ScrollingCreditsMenu : MonoBehaviour, IMenuPanel
    {
        [SerializeField] protected Selectable defaultSelectable;

        void OnEnable()
        {
            UpdateNavigation();
            SetSelectionToDefault();
        }

        public void Close()
        {
            SceneChangeManager.Instance.ToMainMenu();
        }

        public void SetSelectionToDefault()
        {
            StartCoroutine(SkipNonInteractable.DelaySelect(defaultSelectable));
        }

        public void UpdateNavigation()
        {

        }
    }
}
