// Stand-in for UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): plain listener lists, written from src/'s callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners added in code, or by a test standing in for the inspector wiring.
    [Serializable]
    public class UnityEvent
    {
        private List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }

        // A clone made by Instantiate gets its own list holding the same listeners.
        internal UnityEvent Copy() { var c = (UnityEvent)MemberwiseClone(); c.calls = new List<UnityAction>(calls); return c; }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        private List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }

        internal UnityEvent<T0> Copy() { var c = (UnityEvent<T0>)MemberwiseClone(); c.calls = new List<UnityAction<T0>>(calls); return c; }
    }
}
