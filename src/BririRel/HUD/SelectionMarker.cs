/*
 * A vertical input moves the selection one step, unless the 0.15 s lock from the previous step is
 * still active; Submit calls OnSubmit with the current index. SetListPosition wraps the index into
 * range, GetTargetPosition steps past unselectable children and stores where it lands, and
 * OnChange then gets the new and old index. UpdatePosition copies that child's world y, and x if
 * enabled, onto the marker. JumpToPosition moves without sounds and releases the lock.
 * PositionAfterLayoutFinish waits until child positions are laid out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BririRel.Audio;
using UnityEngine;
using UnityEngine.UI;
using Action = System.Action;
using UI = UnityEngine.UI;

namespace BririRel.HUD {
    /// <summary>
    /// Moves a marker over the children of a vertical layout, skipping inactive children and
    /// those tagged NotSelectable, and wrapping at both ends.
    /// </summary>
    public class SelectionMarker : MonoBehaviour {
        #region Variables

        private const float MovementDelay = 0.15f;
        public static Color notSelectableListEntryColor = Color.gray;
        public bool adjustVertically = true, adjustHorizontally = false;

        #endregion

        #region Properties

        protected RectTransform RT { get; set; }
        protected int ListPosition { get; set; }
        /// <summary>
        /// -1 until a first position has been set.
        /// </summary>
        protected int LastPosition { get; set; } = -1;
        /// <summary>
        /// -1 moves up toward lower indices, +1 moves down and 0 is used for jumps; when skipping,
        /// 0 steps forward.
        /// </summary>
        protected int MovingDirection { get; set; }
        protected Color ColorOnLastPosition { get; set; } = Color.white;

        public UI.VerticalLayoutGroup AssociatedList { get; set; }
        public bool Moveable { get; set; } = true;

        /// <summary>
        /// The default throws, so an owner must assign OnSubmit before Submit can be pressed.
        /// </summary>
        public System.Action<int> OnSubmit { get; set; } =
            _ => { throw new InvalidOperationException("No OnSubmit function"); };

        public System.Action<int, int> OnChange { get; set; } = (current, last) => { };

        /// <summary>
        /// -1 when the list has no children.
        /// </summary>
        protected int MaxIndex => AssociatedList.transform.childCount - 1;

        #endregion

        #region Functions

        private void Awake() {
            RT = GetComponent<RectTransform>();

            if (AssociatedList == null) {
                // Searches the parent's subtree, which includes this marker's siblings.
                AssociatedList = transform.parent.GetComponentInChildren<UI.VerticalLayoutGroup>();
            }
        }

        private void Update() {
            HandleInput();
        }

        protected virtual void HandleInput() {
            bool thereIsNewPosition = CheckInputOfAxis();
            bool submitButtonPressed = CheckSubmitButton();

            if (thereIsNewPosition) {
                // Axis input is ignored until DelayMovement releases the lock, so holding a
                // direction repeats about every 0.15 s.
                Moveable = false;
                StartCoroutine(DelayMovement());
                AudioManager.Instance.Play("menu_button_select");
                UpdatePosition();
            }

            if (submitButtonPressed) {
                AudioManager.Instance.Play("menu_button_click");
                OnSubmit(ListPosition);
            }
        }

        protected bool CheckInputOfAxis() {
            if (Moveable) {
                // Positive vertical input, up, selects the lower index.
                if (Input.GetAxisRaw("Vertical") > 0) {
                    MovingDirection = -1;
                    SetListPosition(ListPosition - 1);
                    return true;
                }
                else if (Input.GetAxisRaw("Vertical") < 0) {
                    MovingDirection = +1;
                    SetListPosition(ListPosition + 1);
                    return true;
                }
            }

            return false;
        }

        protected bool CheckSubmitButton() {
            return Input.GetButtonDown("Submit");
        }

        public virtual void UpdatePosition() {
            if (AssociatedList.transform.childCount > 0) {
                var pos = RT.position;

                var targetPosition = GetTargetPosition(ListPosition);
                if (adjustVertically) {
                    pos.y = targetPosition.y;
                }

                if (adjustHorizontally) {
                    pos.x = targetPosition.x;
                }

                RT.position = pos;
            }
            else {
                // With an empty list, -1 marks that nothing is selected.
                ListPosition = -1;
            }
        }

        private Vector3 GetTargetPosition(int listPosition, bool recursiveCall = false) {
            // Returning to the starting index means every child was skipped. For example, with
            // three unselectable children starting at 1 and moving +1, the path is 2, 0, 1, and
            // then child 0 is used.
            if (recursiveCall && listPosition == ListPosition) {
                ListPosition = 0;
                Debug.LogWarning($"Given list does not contain a selectable object.");
                return AssociatedList.transform.GetChild(0).GetComponent<RectTransform>().position;
            }

            var child = AssociatedList.transform.GetChild(listPosition).gameObject;
            if (child.CompareTag("NotSelectable") || !child.activeSelf) {
                // The new index is wrapped through ValidateListPosition, so skipping past either
                // end continues at the other end.
                var newPosition = listPosition + (MovingDirection >= 0 ? 1 : -1);
                return GetTargetPosition(ValidateListPosition(newPosition), recursiveCall: true);
            }
            
            // Stores the landing index so SetListPosition and OnChange see where the marker
            // actually stops.
            ListPosition = listPosition;
            return child.GetComponent<RectTransform>().position;
        }

        /// <summary>
        /// Sets the selection marker to the given position without triggering any SelectionMarker events.
        /// Additionally resumes moving the marker with control inputs.
        /// </summary>
        /// <param name="position">New position</param>
        public void JumpToPosition(int position) {
            MovingDirection = 0;
            SetListPosition(position);
            UpdatePosition();
            Moveable = true;
        }


        /// <summary>
        /// Sets the new position in the list of the selection marker.
        /// </summary>
        /// <param name="position">New position</param>
        public virtual void SetListPosition(int position) {
            // Remembered before the update so OnChange can report both indices.
            LastPosition = ListPosition;
            ListPosition = ValidateListPosition(position);
            // Steps over unselectable children first, so OnChange reports where the marker lands.
            if (MaxIndex >= 0) {
                GetTargetPosition(ListPosition);
            }
            OnChange(ListPosition, LastPosition);
        }

        private int ValidateListPosition(int position) {
            if (MaxIndex >= 0) {
                // C#'s % keeps the sign, so negatives need the adjustment below. With 4 children,
                // -1 % 4 = -1, which becomes 3 + (-1) + 1 = 3, and 4 becomes 0.
                position %= (MaxIndex + 1);
                if (position < 0) {
                    position = MaxIndex + position + 1;
                }

                return position;
            }

            // An empty list always yields 0.
            return 0;
        }

        private IEnumerator DelayMovement() {
            yield return new WaitForSeconds(MovementDelay);
            Moveable = true;
        }

        public IEnumerator PositionAfterLayoutFinish(int position) {
            // Jumping earlier could read child positions from a layout that is not finished.
            yield return new WaitForLayoutCompletion();
            JumpToPosition(position);
        }

        #endregion
    }
}
