using System;
using System.Collections;
using System.Collections.Generic;

using BririRel.HUD;
using BririRel.Interactable;
using BririRel.MainCharacter;
using BririRel.SkillSystem;
using BririRel.State;

using UnityEngine;
using UnityEngine.UI;

namespace BririRel.Inventory
{

    /// <summary>
    /// Shows the inventory as a scroll list, reusing item widgets, and forwards selection and look
    /// actions.
    /// </summary>
    public class InventoryManager : MonoBehaviour
    {
        [SerializeField] private GameObject itemPrefab;
        /// <summary>
        /// This GameObject is used to represent the item list. It requires all the components of a scroll view, e.g. having a viewport, etc.
        /// </summary>
        [SerializeField] private GameObject scrollView;
        [SerializeField] private SelectionMarkerInventory selector;

        [NonSerialized]
        public InputStateManagerPlayerContext inputManager;
        private List<ItemEntry> itemEntries;
        private List<GameObject> listObjects = new List<GameObject>();
        private VerticalLayoutGroup list;

        void Start()
        {
            list = scrollView.GetComponentInChildren<VerticalLayoutGroup>();
            // Selector callbacks are wired here, before the list is first opened.
            selector.OnSubmit = SelectItemAtIndex;
            selector.OnLook = LookAtItemAtIndex;
            InitializeItemListSpacing();
            scrollView.SetActive(false);
        }


        /// <summary>
        /// Description of the procedure when the ItemList is opened.
        /// </summary>
        public void OpenItemList()
        {
            scrollView.SetActive(true);
            selector.Moveable = true;
            // Refetched each time the list opens, so indices from the selector match this list.
            itemEntries = GameState.Instance.ItemState.GetOrderedInventoryItems();
            int i = 0;
            for (; i < itemEntries.Count; i++)
            {
                // Did run out of items in the itemList?
                if (i >= listObjects.Count)
                {
                    listObjects.Add(Instantiate(itemPrefab, list.transform));
                }

                listObjects[i].gameObject.SetActive(true);
                listObjects[i].GetComponent<Image>().sprite = Resources.Load<Sprite>(itemEntries[i].ResourcePath);

            }
            // Check if we still have unused items in the itemList
            while (i < listObjects.Count)
            {
                Destroy(listObjects[i].gameObject);
                listObjects.RemoveAt(i);
            }
            StartCoroutine(JumpCursor());
        }
        public void InitializeItemListSpacing()
        {
            VerticalLayoutGroup associatedList = selector.AssociatedList;
            float listHeight = GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect.height - associatedList.padding.bottom - associatedList.padding.top;
            float itemHeight = itemPrefab.GetComponent<RectTransform>().rect.height;
            int itemsAtSameTimeVisible = (int)Mathf.Floor(listHeight / itemHeight);
            // Spreads leftover height over the gaps, e.g. 500 tall and 100 per item gives 5 items
            // and 0 spacing; with only one item fitting, the leftover counts as one gap.
            float spacing = (listHeight - itemsAtSameTimeVisible * itemHeight) / Mathf.Max(itemsAtSameTimeVisible - 1, 1);
            selector.AssociatedList.spacing = spacing;
            selector.ItemsVisibleAtSameTime = itemsAtSameTimeVisible;
            selector.MovementSize = itemHeight + selector.AssociatedList.spacing;
        }

        public IEnumerator JumpCursor()
        {
            selector.SetListPosition(0);

            // The selector is placed only after layout finishes, so it uses the final item
            // positions.
            yield return new WaitForLayoutCompletion();
            selector.UpdatePosition();
        }

        /// <summary>
        /// Description of the procedure when the item list is closed.
        /// </summary>
        public void CloseItemList()
        {
            scrollView.SetActive(false);
        }

        public void LookAtItemAtIndex(int index)
        {
            // -1 means no selection; also checked against the list size.
            if (index != -1 && index < itemEntries.Count)
            {
                InteractionManager.Instance.HandleInteraction(itemEntries[index].ID, ActionType.Look, true, true);
                CloseItemList();
            }
        }

        public void SelectItemAtIndex(int index)
        {
            // Negative index means cancel: control returns to the player and the list closes.
            if (index >= 0 && index < itemEntries.Count)
            {
                inputManager.TryToUseItem(itemEntries[index]);
            }
            else
            {
                inputManager.State = InputState.Player;
                CloseItemList();
            }
        }
    }
}
