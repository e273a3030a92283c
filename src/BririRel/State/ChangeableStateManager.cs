using System;
using System.Collections.Generic;
using UnityEngine;

namespace BririRel.State
{
    /// <summary>
    /// Manages the state of all <see cref="ChangeableState"/>s.
    /// </summary>
    public class ChangeableStateManager : IStateHolder
    {
        /// <summary>
        /// Represents all stored states identified by its ID.
        /// </summary>
        [SerializeField]
        public Dictionary<string, ChangeableState> changeableStates = new Dictionary<string, ChangeableState>();

        /// <summary>
        /// This function returns the flag state of an event.
        /// This function only returns the value of the first event in the identifier. If the state hasn't been found, the fallback constructor will be called.
        /// If the event is not listed in the state, that ID will be added to the list with the state "False".
        /// </summary>
        /// <returns>True or False</returns>
        /// <param name="identifier">The identifier of the game event</param>
        public virtual bool GetFlagValue(string identifier)
        {
            // The identifier must contain at least one '/', because index 1 of the split result is
            // read; without it the lookup throws IndexOutOfRangeException. Split stops at two
            // parts, so "knife_01/a/b" reaches state "knife_01" with field "a/b".
            var stateIdFieldId = ExtractFieldIdAndChangeableState(identifier);
            return stateIdFieldId.Item2.GetFlagValue(stateIdFieldId.Item1);
        }

        /// <summary>
        /// This function sets the flag of the event's field which is defined by the parameter <paramref name="identifier"/> in a state, if exists.
        /// </summary>
        /// <returns>The flag value of the set event.</returns>
        /// <param name="identifier">The identifier of the game event</param>
        /// <param name="value">The value the state should be set to</param>
        public virtual bool SetFlagValue(string identifier, bool value)
        {
            var stateIdFieldId = ExtractFieldIdAndChangeableState(identifier);
            return stateIdFieldId.Item2.SetFlagValue(stateIdFieldId.Item1, value);
        }

        /// <summary>
        /// This function returns the current value of the event's counter of the state given by the <paramref name="identifier"/> parameter.
        /// The identifier can be given with slashed, e.g. 'parent/child'.
        /// If the event is not listed in the state, that ID will be added to the list with the value zero.
        /// </summary>
        /// <returns>An integer value of the counter</returns>
        /// <param name="identifier">The identifier of the game event, with slashes to define hierarchical order</param>
        public virtual int GetCounterValue(string identifier)
        {
            var stateIdFieldId = ExtractFieldIdAndChangeableState(identifier);
            return stateIdFieldId.Item2.GetCounterValue(stateIdFieldId.Item1);
        }

        /// <summary>
        /// This function sets the current counter value of a counter field in the state, given the event identifier at parameter <paramref name="identifier"/>.The function operates on the basis of the counter value. 
        /// The counter value is passed by a <see cref="Func{Int32, Int32}"/> as parameter <paramref name="counterChange">counterChange</paramref>.
        /// The initial value is treated as zero, if not given.
        /// </summary>
        /// <returns>An integer value of the counter</returns>
        /// <param name="identifier">The identifier of the game event, with slashes to define hierarchical order.</param>
        /// <param name="counterChange">The functional mapping of the old counter value to the new one</param>
        public virtual int SetCounterValue(string identifier, Func<int, int> counterChange)
        {
            var stateIdFieldId = ExtractFieldIdAndChangeableState(identifier);
            return stateIdFieldId.Item2.SetCounterValue(stateIdFieldId.Item1, counterChange);
        }

        /// <summary>
        /// This function returns the string value of the event variable of the state given by the <paramref name="identifier"/> parameter.
        /// The identifier can be given with slashed, e.g. 'parent/child'.
        /// If the event is not listed in the state, that ID will be added to the list with the value null.
        /// </summary>
        /// <returns>The string value set to the game event (maybe null).</returns>
        /// <param name="identifier">The identifier of the game event, with slashes to define hierarchical order</param>
        public virtual string GetStringValue(string identifier)
        {
            var stateIdFieldId = ExtractFieldIdAndChangeableState(identifier);
            return stateIdFieldId.Item2.GetStringValue(stateIdFieldId.Item1);
        }

        /// <summary>
        /// This function sets the value given by parameter <paramref name="value"/> to the event variable in the state identifier by parameter <paramref name="identifier"/>.
        /// The identifier can be given with slashes, e.g. 'parent/child'.
        /// </summary>
        /// <returns>The string value set to the game event.</returns>
        /// <param name="identifier">The identifier of the game event, with slashes to define its hierarchical order</param>
        /// <param name="value">The value the state should be set to</param>
        public virtual string SetStringValue(string identifier, string value)
        {
            var stateIdFieldId = ExtractFieldIdAndChangeableState(identifier);
            return stateIdFieldId.Item2.SetStringValue(stateIdFieldId.Item1, value);
        }

        /// <summary>
        /// This method adds a <see cref="ChangeableState"/> to the Dictionary of ManagedChangeableStates. If the considered state
        /// does not exist in the dictionary it is added, however if the state already exists a 
        /// overriding assignment is presented.
        /// </summary>
        /// <param name="state">The state to be added.</param>
        protected void AddStateToDictionary(ChangeableState state)
        {
            // Indexer assignment, so a second state with the same ID replaces the first instead of
            // throwing.
            changeableStates[state.ID] = state;
        }

        /// <summary>
        /// This method adds a <see cref="List{ChangeableState}"/>, which presents a list of <see cref="ChangeableState"/>s to the Dictionary of 
        /// ManagedChangeableStates. If the considered states do not exist in the dictionary yet, they will be added, otherwise the
        /// overriding assignment will be presented.
        /// </summary>
        /// <param name="states">The states to be added.</param>
        protected void AddStatesToDictionary(List<ChangeableState> states)
        {
            // States are added in list order, so for duplicate IDs the last one in the list wins.
            states.ForEach(AddStateToDictionary);
        }

        /// <summary>
        /// This function gets a <see cref="ChangeableState"/>, which is created with the same ID as passed to the function via <paramref name="identifier"/>,
        /// if it does not yet exist in the dictionary.
        /// </summary>
        /// <returns>The <see cref="ChangeableState"/>, which has the same ID as passed id.</returns>
        /// <param name="identifier">The identifier that is passed to access the dictionary.</param>
        protected virtual ChangeableState GetChangeableState(string identifier)
        {
            // In this base manager any unknown state ID creates and stores an empty state, so a
            // misspelled ID silently starts a new entry rather than failing.
            if (!changeableStates.ContainsKey(identifier))
            {
                AddStateToDictionary(new ChangeableState(identifier));
            }

            return changeableStates[identifier];
        }


        /// <summary>
        /// This function extracts out of the <paramref name="identifier"/> string the state id and the field id (flag/variable/counter).
        /// The identifier can be given with slashes, e.g. 'parent/child'.
        /// </summary>
        /// <returns>The field identifier and the instancing changeable state as <see cref="Tuple{String, ChangeableState}"/></returns>
        /// <param name="identifier">The dictionary key of the given field to be changed</param>
        protected Tuple<string, ChangeableState> ExtractFieldIdAndChangeableState(String identifier)
        {
            // Only the first separator splits; everything after it, slashes included, is the field
            // key inside the state.
            var stateAndFieldId = identifier.Split(GameState.ReferenceSplitter, 2);
            // Dispatches through the virtual lookup, so subclasses decide whether unknown state
            // IDs are created or rejected.
            var state = GetChangeableState(stateAndFieldId[0]);
            return new Tuple<string, ChangeableState>(stateAndFieldId[1], state);
        }
    }
}
