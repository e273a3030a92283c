/*
 * Gathers the values written in one batch, keyed by identifier, so handlers can check whether a
 * key changed to a given value. A repeated key keeps only its last value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BririRel.State
{
    public class EAStateChange<T> : System.EventArgs
    {
        private Dictionary<string, T> valueChanges = new Dictionary<string, T>();

        public void Add(string key, T value)
        {
            valueChanges[key] = value;
        }

        public bool ContainsChanges()
        {
            return valueChanges.Count > 0;
        }

        public bool Check(string key, T value)
        {
            return valueChanges.TryGetValue(key, out T changedValue) && EqualityComparer<T>.Default.Equals(changedValue, value);
        }
    }
}
