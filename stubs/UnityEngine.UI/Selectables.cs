// Stand-in for UnityEngine.UI's Selectable, Navigation, ColorBlock, Button, Toggle and Slider, written from src/'s callers.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Navigation, colours and the controls that EventSystem moves between and submits to, with
    /// only part of Unity's behaviour.
    /// </summary>
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color disabledColor { get; set; }
    }

    public class Selectable : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, ISerializationCallbackReceiver
    {
        internal static readonly List<Selectable> all = new List<Selectable>();
        private bool interactableValue = true;

        static Selectable() { StandIn.OnReset += all.Clear; }

        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, disabledColor = new Color(0.784f, 0.784f, 0.784f, 0.502f) };

        // Turning interactable off while selected drops the selection, as Unity does.
        public bool interactable
        {
            get => interactableValue;
            set
            {
                if (interactableValue == value) return;
                interactableValue = value;
                EventSystem es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject && !es.alreadySelecting)
                    es.SetSelectedGameObject(null);
            }
        }

        protected virtual void OnEnable() { if (!all.Contains(this)) all.Add(this); }
        protected virtual void OnDisable() => all.Remove(this);

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// These are empty, where Unity's Selectable runs its colour transition, so colors never
        /// reaches a graphic.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }

        // Explicit navigation follows the selectOn* links; the automatic modes pick the nearest
        // enabled, interactable Selectable in that direction (by world position).
        public virtual Selectable FindSelectableOnUp() => Find(Vector3.up, Navigation.Mode.Vertical, navigation.selectOnUp);
        public virtual Selectable FindSelectableOnDown() => Find(Vector3.down, Navigation.Mode.Vertical, navigation.selectOnDown);
        public virtual Selectable FindSelectableOnLeft() => Find(Vector3.left, Navigation.Mode.Horizontal, navigation.selectOnLeft);
        public virtual Selectable FindSelectableOnRight() => Find(Vector3.right, Navigation.Mode.Horizontal, navigation.selectOnRight);

        /// <summary>
        /// Distances run between transform positions, where Unity measures from this rect's edge to
        /// the other rect's centre.
        /// </summary>
        private Selectable Find(Vector3 dir, Navigation.Mode axis, Selectable explicitTarget)
        {
            Navigation.Mode mode = navigation.mode;
            if (mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((mode & axis) == 0) return null;
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable s in all)
            {
                if (s == this || s == null || !s.isActiveAndEnabled || !s.interactable || s.navigation.mode == Navigation.Mode.None) continue;
                Vector3 d = s.transform.position - from;
                float dot = Vector3.Dot(dir, d);
                if (dot <= 0f) continue;
                float score = dot / d.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = s; }
            }
            return best;
        }

        // Input from the EventSystem: a step of the Horizontal/Vertical axes, and Submit.
        internal virtual void OnMoveInput(Vector2 dir)
        {
            Selectable next = dir.y > 0 ? FindSelectableOnUp() : dir.y < 0 ? FindSelectableOnDown()
                : dir.x > 0 ? FindSelectableOnRight() : FindSelectableOnLeft();
            if (next != null && next.isActiveAndEnabled) EventSystem.current?.SetSelectedGameObject(next.gameObject);
        }

        internal virtual void OnSubmitInput() { }

        internal virtual void OnCloned() { }
        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        // Instantiate calls this on the clone: each clone gets its own event objects.
        void ISerializationCallbackReceiver.OnAfterDeserialize() => OnCloned();
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        internal override void OnSubmitInput() { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
        internal override void OnCloned() => onClick = (ButtonClickedEvent)onClick?.Copy();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool isOnValue;

        public bool isOn
        {
            get => isOnValue;
            set
            {
                if (isOnValue == value) return;
                isOnValue = value;
                onValueChanged.Invoke(value);
            }
        }

        internal override void OnSubmitInput() { if (isActiveAndEnabled && interactable) isOn = !isOn; }
        internal override void OnCloned() => onValueChanged = (ToggleEvent)onValueChanged?.Copy();
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        public RectTransform fillRect;
        private float maxValueField = 1f, valueField;

        // Changing the range re-clamps the value (raising onValueChanged if it moves).
        public float maxValue { get => maxValueField; set { maxValueField = value; Set(valueField); } }
        public float value { get => valueField; set => Set(value); }

        private void Set(float input)
        {
            // Here the range starts at 0. Unity's Slider also has minValue and wholeNumbers, and
            // moves fillRect, which this stub never touches.
            float v = Mathf.Clamp(input, 0f, maxValueField);
            if (v == valueField) return;
            valueField = v;
            onValueChanged.Invoke(v);
        }

        // Left/Right steps the value (a tenth of the range) unless navigation leads elsewhere.
        internal override void OnMoveInput(Vector2 dir)
        {
            Selectable next = dir.x < 0 ? FindSelectableOnLeft() : dir.x > 0 ? FindSelectableOnRight() : null;
            if (dir.x == 0 || next != null || !isActiveAndEnabled || !interactable) { base.OnMoveInput(dir); return; }
            float step = maxValueField * 0.1f;
            value = valueField + Mathf.Sign(dir.x) * step;
        }

        /// <summary>
        /// Unity returns null only for a left-to-right slider under automatic navigation. This stub
        /// has no direction and always does so.
        /// </summary>
        public override Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft();
        public override Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight();
        internal override void OnCloned() => onValueChanged = (SliderEvent)onValueChanged?.Copy();
    }
}
