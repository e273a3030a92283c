using System;
using System.Collections.Generic;
using FullSerializer;

namespace BririRel.State
{
    /// <summary>
    /// This represents a changeable state the game stores for each item
    /// </summary>
    public class ChangeableState : IStateHolder
    {
        /// <summary>
        /// FullSerializer writes this property into the save; together with the dictionaries below
        /// it is the whole persisted state of one holder.
        /// </summary>
        [fsProperty]
        public string ID { get; set; }

        /// <summary>
        /// Represents the current status of a game event.
        /// True means the event did occur, false means the event did not occur.
        /// </summary>
        public Dictionary<string, bool> flagState = new Dictionary<string, bool>();

        /// <summary>
        /// Represents the current status of a variable counter attached to this game event.
        /// To change the value, you have to give a function of the changeable value.
        /// </summary>
        public Dictionary<string, int> counterState = new Dictionary<string, int>();

        /// <summary>
        /// Represents the current status of a variable attached to this game event.
        /// To change the value, you have to insert a string with the new value.
        /// </summary>
        public Dictionary<string, string> valueState = new Dictionary<string, string>();

        /// <summary>
        /// paramterless constructor required for the serialization (in ex. FullSerializer)
        /// </summary>
        public ChangeableState() { }

        public ChangeableState(string id)
        {
            // The ID is the key this state is stored under in a manager's dictionary, so it must
            // match the first path segment used to reach it.
            this.ID = id;
        }

        /// <summary>
        /// This function returns the flag state of an event.
        /// If the event is not listed in the state, that ID will be added to the list with the state "False".
        /// </summary>
        /// <returns>True or False</returns>
        /// <param name="identifier">The identifier of the game event</param>
        public virtual bool GetFlagValue(string identifier)
        {
            if (flagState.ContainsKey(identifier))
            {
                return flagState[identifier];
            }
            // Reading an unknown flag writes it as false, so a read can grow the dictionary and
            // the key then appears in the next save.
            SetFlagValue(identifier, false);
            return false;
        }

        /// <summary>
        /// This function sets the flag of a game event to the given parameter.
        /// The initial value may differ from the value given in the parameter
        /// </summary>
        /// <returns>The flag value of the set event.</returns>
        /// <param name="identifier">The identifier of the game event</param>
        /// <param name="value">The value the state should be set to</param>
        public virtual bool SetFlagValue(string identifier, bool value)
        {
            // Setting overwrites any earlier value; the return is the value just stored, which
            // callers forward to change listeners.
            flagState[identifier] = value;
            return flagState[identifier];
        }

        /// <summary>
        /// This function returns the current value of a game event's counter.
        /// If the event is not listed in the state, that ID will be added to the list with the value zero.
        /// </summary>
        /// <returns>An integer value of the counter</returns>
        /// <param name="identifier">The identifier of the game event</param>
        public virtual int GetCounterValue(string identifier)
        {
            if (counterState.ContainsKey(identifier))
            {
                return counterState[identifier];
            }
            // Like flags, reading an unknown counter stores zero, so the key exists after the
            // first read.
            SetCounterValue(identifier, delegate { return 0; });
            return 0;
        }

        /// <summary>
        /// This function sets the current counter value of a game event with a given function.
        /// The initial value is treated as zero, if not given.
        /// </summary>
        /// <returns>An integer value of the counter</returns>
        /// <param name="identifier">The identifier of the game event</param>
        /// <param name="counterChange">The functional mapping of the old counter value written to he new one</param>
        public virtual int SetCounterValue(string identifier, Func<int, int> counterChange)
        {
            // TryGetValue leaves currentCounter at zero when the key is missing, which is why a
            // new counter starts from zero; for example i => i + 3 on an unknown key stores 3.
            counterState.TryGetValue(identifier, out int currentCounter);
            // The function gets the old value and its result replaces it; any exception it throws
            // leaves the counter unchanged.
            counterState[identifier] = counterChange(currentCounter);
            return counterState[identifier];
        }

        /// <summary>
        /// This function returns the string value of a game event's variable.
        /// If the event is not listed in the state, that ID will be added to the list with the value null.
        /// </summary>
        /// <returns>The string value set to the game event (maybe null).</returns>
        /// <param name="identifier">The identifier of the game event</param>
        public virtual string GetStringValue(string identifier)
        {
            if (valueState.ContainsKey(identifier))
            {
                return valueState[identifier];
            }
            // An unknown string key is stored with a null value, so ContainsKey is true afterwards
            // while the value stays null.
            SetStringValue(identifier, null);
            return null;
        }

        /// <summary>
        /// This function sets the current string value of a game event defined by the parameter given as parameter.
        /// </summary>
        /// <returns>The string value set to the game event.</returns>
        /// <param name="identifier">The identifier of the game event</param>
        /// <param name="value">The value the state should be set to</param>
        public virtual string SetStringValue(string identifier, string value)
        {
            valueState[identifier] = value;
            return valueState[identifier];
        }
    }
}
