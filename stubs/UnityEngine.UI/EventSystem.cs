// Stand-in for UnityEngine.EventSystems (EventSystem, BaseEventData, PointerEventData, select/deselect/pointer-enter handlers), written from src/'s callers.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler { void OnDeselect(BaseEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }

    // Holds the selection and, standing in for the standalone input module, turns the
    // Horizontal/Vertical axes into moves between Selectables and the Submit button into a submit
    // on the selected one (while sendNavigationEvents is on).
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private GameObject selected;
        private float repeatTimer = -1f;

        static EventSystem() { StandIn.OnReset += systems.Clear; }

        // The most recently enabled EventSystem that is still enabled.
        public static EventSystem current => systems.Count > 0 ? systems[systems.Count - 1] : null;

        public bool sendNavigationEvents { get; set; } = true;
        public bool alreadySelecting { get; private set; }
        public GameObject currentSelectedGameObject => selected;

        protected virtual void OnEnable() { systems.Remove(this); systems.Add(this); }
        protected virtual void OnDisable() => systems.Remove(this);

        public void SetSelectedGameObject(GameObject selected)
        {
            var pointer = new BaseEventData(this);
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            alreadySelecting = true;
            try
            {
                if (selected == this.selected) return;
                Send<IDeselectHandler>(this.selected, h => h.OnDeselect(pointer));
                this.selected = selected;
                Send<ISelectHandler>(selected, h => h.OnSelect(pointer));
            }
            finally { alreadySelecting = false; }
        }

        // Calls the handler on every active and enabled component of the object that implements it.
        private static void Send<T>(GameObject go, Action<T> call)
        {
            if (go == null) return;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (!(c is T h) || c is Behaviour b && !b.isActiveAndEnabled) continue;
                try { call(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        private void Update()
        {
            if (current != this || !sendNavigationEvents) return;
            var axis = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
            bool step = false;
            // A held axis steps at once, then after 0.5 s, then every 0.1 s (unscaled: menus run paused).
            if (axis.sqrMagnitude < 0.36f) repeatTimer = -1f;
            else if (repeatTimer < 0f) { repeatTimer = 0.5f; step = true; }
            else if ((repeatTimer -= Time.unscaledDeltaTime) <= 0f) { repeatTimer = 0.1f; step = true; }
            if (step)
            {
                Vector2 dir = Mathf.Abs(axis.x) > Mathf.Abs(axis.y)
                    ? new Vector2(Mathf.Sign(axis.x), 0f) : new Vector2(0f, Mathf.Sign(axis.y));
                SelectedSelectable()?.OnMoveInput(dir);
            }
            if (Input.GetButtonDown("Submit")) SelectedSelectable()?.OnSubmitInput();
        }

        private Selectable SelectedSelectable()
        {
            Selectable s = selected != null && selected.activeInHierarchy ? selected.GetComponent<Selectable>() : null;
            return s != null ? s : null;
        }
    }
}
