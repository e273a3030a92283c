/*
 * Set of variable changes keyed by variable name. Counters map to a function from the old value to
 * the new one, while flags and string values map to the value to assign. DefinitionConverter fills
 * it from data, and ValueDebugger builds one by hand for GameState.ExecuteDefines.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using BririRel.Serialization.Converter;
using UnityEngine;

namespace BririRel.Serialization.Schema
{
    [fsObject(Converter = typeof(DefinitionConverter))]
    public class Definitions : ICloneable
    {
        public Dictionary<string, Func<int, int>> counterDefinition;
        public Dictionary<string, bool> flagDefinition;
        public Dictionary<string, string> valueDefinition;

        public Definitions()
        {
            counterDefinition = new Dictionary<string, Func<int, int>>();
            flagDefinition = new Dictionary<string, bool>();
            valueDefinition = new Dictionary<string, string>();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Clone copies all three dictionaries, so entries can be added to or removed from the copy
        /// without touching the original. The counter function delegates stay shared between both
        /// copies.
        /// </summary>
        public Definitions Clone()
        {
            return new Definitions
            {
                counterDefinition = new Dictionary<string, Func<int, int>>(counterDefinition),
                flagDefinition = new Dictionary<string, bool>(flagDefinition),
                valueDefinition = new Dictionary<string, string>(valueDefinition)
            };
        }
    }
}
