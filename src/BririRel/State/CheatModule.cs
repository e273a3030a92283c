using BririRel.Serialization.Schema;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BririRel.State
{

    /// <summary>
    /// This module is used to allow a developer to enter temporary flags via unitys editor 
    /// to allow an easier debugging process and just for debug purpose.
    /// </summary>
    public class CheatModule : MonoBehaviour
    {
        /// <summary>
        /// Editor lists; only entries marked active are applied, and two active entries with the
        /// same key make ToDictionary throw ArgumentException.
        /// </summary>
        public List<FlagKVP> flags = new List<FlagKVP>();
        public List<CounterKVP> counter = new List<CounterKVP>();
        public List<ValueKVP> values = new List<ValueKVP>();

        /// <summary>
        /// This function is used to collect all state updates to be sent to a <see cref="Definitions"/> object.
        /// </summary>
        public Definitions Define => new Definitions
        {
            flagDefinition = KVP<bool>.ToDictionary(flags),
            counterDefinition = KVP<int>.ToDictionary(counter)
                .ToDictionary(pair => pair.Key, pair => new System.Func<int, int>(i => pair.Value)),
            valueDefinition = KVP<string>.ToDictionary(values)
        };

        /// <summary>
        /// This function is used to call <see cref="GameState"/>. <see cref="Definitions"/> to pass on all inserted updates to the game state.
        /// </summary>
        public void ApplyDefinitions()
        {
            // Goes through the same path as gameplay changes, so listeners of the state change
            // events fire for debug values too; GameState.Instance throws if no game state was
            // created or loaded.
            GameState.Instance.ExecuteDefines(Define);
        }
    }

    /// <summary>
    /// This class is an abstract implementation of the flags a developer can use to debug the game.
    /// </summary>
    /// <typeparam name="T">the value typ, e.g: bool => flag</typeparam>
    public class KVP<T>
    {
        public bool active;
        public string key;
        public T value;

        /// <summary>
        /// this method instantiates a dictionary of only active <paramref name="list"/>-values 
        /// </summary>
        /// <param name="list">the inserted <paramref name="list"/> of <seealso cref="KVP{T}"/>-objects</param>
        /// <returns>a dictionary containing only the flags that are active (thus placed in the list)</returns>
        public static Dictionary<string, T> ToDictionary(IEnumerable<KVP<T>> list)
        { 
            // Inactive entries are filtered before building the dictionary, so an inactive
            // duplicate key is harmless, but active duplicates or a null key throw.
            return list.Where(kvp => kvp.active).ToDictionary(kvp => kvp.key, kvp => kvp.value);
        }
    }

    /// <summary>
    /// this is the model for the bool typed (e.g. flags) key.value pair which can be visualized to be parsed by serialization.
    /// </summary>
    [System.Serializable]
    public class FlagKVP : KVP<bool> { }

    /// <summary>
    /// this is the model for the int typed (e.g. counters) key.value pair which can be visualized by serialization.
    /// </summary>
    [System.Serializable]
    public class CounterKVP : KVP<int> { }

    /// <summary>
    /// this is the model for the string typed (e.g. values) key.value pair which can be visualized by serialization.
    /// </summary>
    [System.Serializable]
    public class ValueKVP : KVP<string> { }

}
