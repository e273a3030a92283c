/*
 * Store promo panel. On enable it selects defaultSelectable at the end of the frame, Close returns
 * to the main menu, and OpenStorePage forwards to MenuFunctions so a button can open the store
 * page.
 */
using UnityEngine;
using UnityEngine.UI;
using BririRel.SceneChange;

namespace BririRel.Menu
{
    public class StorePromoMenu : MonoBehaviour, IMenuPanel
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

        public void OpenStorePage()
        {
            MenuFunctions.OpenStorePage();
        }
    }
}
