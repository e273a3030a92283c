/*
 * Moves selection past a non-interactable selectable. When such a selectable is selected, the
 * current axis input sets the direction of travel. The code follows that direction's explicit
 * navigation links past inactive objects, turns to the opposite neighbour when the chain ends, and
 * tries fallbackSelectable when the first link is missing. DelaySelect does the actual selecting
 * at the end of the frame and is also used by other menus.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BririRel.Menu
{
    [RequireComponent(typeof(Selectable))]
    public class SkipNonInteractable : MonoBehaviour, ISelectHandler
    {
        [Tooltip("Try to select this fallback if regular skip fails")]
        [SerializeField] Selectable fallbackSelectable;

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
            if (selectable.interactable) return;

            Vector2 direction = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));

            // Only the dominant axis is kept: (0.3, -0.8) becomes (0, -0.8), a move down. On a tie
            // the vertical part is dropped, so horizontal wins.
            if (Mathf.Abs(direction.y) > Mathf.Abs(direction.x))
                direction.x = 0;
            else
                direction.y = 0;

            Selectable next;

            if (direction.y < 0)
            {
                next = selectable.navigation.selectOnDown;
                // No link in this direction: the fallback is tried first, then the opposite
                // neighbour.
                if (next == null)
                {
                    if (TryFallbackSelect()) { return; }
                    next = selectable.navigation.selectOnUp;
                }
                else
                {
                    // Only activeInHierarchy is checked, so an active but non-interactable target
                    // is still chosen.
                    while (!next.gameObject.activeInHierarchy)
                    {
                        next = next.navigation.selectOnDown;
                        if (next == null)
                        {
                            // The chain ran out. The opposite neighbour is taken without trying
                            // the fallback and without an active check, and DelaySelect handles a
                            // null or inactive result.
                            next = selectable.navigation.selectOnUp;
                            break;
                        }
                    }
                }
            }
            else if (direction.y > 0)
            {
                next = selectable.navigation.selectOnUp;
                if (next == null)
                {
                    if (TryFallbackSelect()) { return; }
                    next = selectable.navigation.selectOnDown;
                }
                else
                {
                    while (!next.gameObject.activeInHierarchy)
                    {
                        next = next.navigation.selectOnUp;
                        if (next == null)
                        {
                            next = selectable.navigation.selectOnDown;
                            break;
                        }
                    }
                }
            }
            else if (direction.x > 0)
            {
                // The horizontal branches mirror the vertical ones, with right and left in place
                // of down and up.
                next = selectable.navigation.selectOnRight;
                if (next == null)
                {
                    if (TryFallbackSelect()) { return; }
                    next = selectable.navigation.selectOnLeft;
                }
                else
                {
                    while (!next.gameObject.activeInHierarchy)
                    {
                        next = next.navigation.selectOnRight;
                        if (next == null)
                        {
                            next = selectable.navigation.selectOnLeft;
                            break;
                        }
                    }
                }
            }
            else if (direction.x < 0)
            {
                next = selectable.navigation.selectOnLeft;
                if (next == null)
                {
                    if (TryFallbackSelect()) { return; }
                    next = selectable.navigation.selectOnRight;
                }
                else
                {
                    while (!next.gameObject.activeInHierarchy)
                    {
                        next = next.navigation.selectOnLeft;
                        if (next == null)
                        {
                            next = selectable.navigation.selectOnRight;
                            break;
                        }
                    }
                }
            }
            else //No direction? Select fallback
            {
                // Zero input, such as selection without a held axis, only tries the fallback. If
                // there is none, selection stays here.
                TryFallbackSelect();
                return;
            }

            StartCoroutine(DelaySelect(next));
        }

        bool TryFallbackSelect()
        {
            if (fallbackSelectable != null && fallbackSelectable.gameObject.activeInHierarchy)
            {
                StartCoroutine(DelaySelect(fallbackSelectable));
                return true;
            }

            return false;
        }

        /// <summary>
        /// One cached instance is yielded by every DelaySelect coroutine instead of allocating a
        /// new one each time.
        /// </summary>
        static readonly YieldInstruction WaitForEndOfFrame = new WaitForEndOfFrame();

        public static IEnumerator DelaySelect(Selectable select)
        {
            // Waiting until the end of the frame puts the Select after the current selection event
            // has been handled.
            yield return WaitForEndOfFrame;
            if (select != null && select.gameObject.activeInHierarchy)
            {
                select.Select();
            }
            else
            {
                // A null or inactive target only logs a warning, and selection is left where it
                // is.
                Debug.LogWarning("Please make sure your explicit navigation is configured correctly.");
            }
        }
    }
}
