/*
 * Moves an inventory cursor through a list that can be longer than the screen, tracking both the
 * item index and the cursor's row inside the visible window, and shifts the list's anchored
 * position when the cursor would leave that window. ItemsVisibleAtSameTime and MovementSize must
 * be set before moving, as every scroll step uses them.
 */
using System;
using BririRel.HUD;

using UnityEngine;

namespace BririRel.Inventory
{
    public class SelectionMarkerInventory : SelectionMarker
    {
        /// <summary>
        /// Row of the cursor inside the visible window, kept from 0 to ItemsVisibleAtSameTime minus
        /// one.
        /// </summary>
        private int screenPosition;

        public int ItemsVisibleAtSameTime { get; set; }
        public float MovementSize { get; set; }

        /// <summary>
        /// Throws until a handler is assigned.
        /// </summary>
        public Action<int> OnLook { get; set; } = (_) =>
        {
            throw new InvalidOperationException("No OnLook function");
        };

        public override void SetListPosition(int position)
        {
            // Out-of-range positions are ignored, leaving the index and the scroll unchanged.
            if (position > MaxIndex || position < 0)
            {
                return;
            }
            int delta = position - ListPosition;
            if (delta > 0)
            {
                if (screenPosition + delta < ItemsVisibleAtSameTime)
                {
                    screenPosition += delta;
                }
                else
                {
                    Vector2 anPos = AssociatedList.GetComponent<RectTransform>().anchoredPosition;
                    // Each item step is one MovementSize, item height plus spacing, set by
                    // InventoryManager. Only the steps past the window's edge scroll.
                    anPos.y += (screenPosition + delta - (ItemsVisibleAtSameTime - 1)) * MovementSize;
                    AssociatedList.GetComponent<RectTransform>().anchoredPosition = anPos;
                    screenPosition = ItemsVisibleAtSameTime - 1;
                }
            }
            else
            {
                if (screenPosition + delta >= 0)
                {
                    screenPosition += delta;
                }
                else
                {
                    // Scrolls back by the rows above the window, e.g. row 1 moving up 3 shifts by
                    // -2 steps and lands on row 0.
                    Vector2 anPos = AssociatedList.GetComponent<RectTransform>().anchoredPosition;
                    anPos.y += (screenPosition + delta) * MovementSize;
                    AssociatedList.GetComponent<RectTransform>().anchoredPosition = anPos;
                    screenPosition = 0;
                }
            }
            ListPosition = position;
        }

        protected override void HandleInput()
        {
            base.HandleInput();
            if (Input.GetButtonDown("Look"))
            {
                OnLook.Invoke(ListPosition);
            }
        }
    }
}
