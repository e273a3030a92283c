/*
 * Set of predicates over game variables keyed by variable name, split into counter, flag and
 * string kinds. RequirementsConverter fills it from data.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using BririRel.Serialization.Converter;
using UnityEngine;

namespace BririRel.Serialization.Schema
{
    [fsObject(Converter = typeof(RequirementsConverter))]
    public class Requirements : ICloneable
    {
        public Dictionary<string, Func<int, bool>> counterRequirements;
        public Dictionary<string, Func<bool, bool>> flagRequirements;
        public Dictionary<string, Func<string, bool>> valueRequirements;

        /// <summary>
        /// The dictionaries start empty rather than null, so the converter can add to them
        /// directly.
        /// </summary>
        public Requirements()
        {
            counterRequirements = new Dictionary<string, Func<int, bool>>();
            flagRequirements = new Dictionary<string, Func<bool, bool>>();
            valueRequirements = new Dictionary<string, Func<string, bool>>();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Clone copies the three dictionaries so the copy can be changed on its own. The predicate
        /// delegates inside them are shared by both copies.
        /// </summary>
        public Requirements Clone()
        {
            return new Requirements
            {
                counterRequirements = new Dictionary<string, Func<int, bool>>(counterRequirements),
                flagRequirements = new Dictionary<string, Func<bool, bool>>(flagRequirements),
                valueRequirements = new Dictionary<string, Func<string, bool>>(valueRequirements)
            };
        }
    }
}
