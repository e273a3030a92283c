/*
 * FullSerializer converter that builds Requirements, a set of per-variable predicates, from a JSON
 * object. As with definitions, the first key character is classified by Utility.ParseVariableType
 * and the rest names the variable. Counters become Func<int,bool> from an optional comparison
 * prefix and a number. Flags become equality tests, and string values become equality tests or,
 * with a "!=" prefix, inequality tests. Lists for counters and strings are combined with logical
 * AND into one predicate per key. Failures are collected across keys and logged once, and writing
 * back to data throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FullSerializer;
using BririRel.Serialization.Schema;
using UnityEngine;

namespace BririRel.Serialization.Converter
{
    public class RequirementsConverter : fsDirectConverter<Requirements>
    {
        public override object CreateInstance(fsData data, Type storageType)
        {
            return new Requirements();
        }

        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref Requirements model)
        {
            var result = fsResult.Success;
            // Each key is handled independently, so one bad key adds a failure but does not stop
            // the others from being added.
            foreach (var kvpData in data)
            {
                var typeChar = kvpData.Key[0];
                var requireKey = kvpData.Key.Substring(1);
                switch (Utility.ParseVariableType(typeChar))
                {
                    case VariableTypes.Counter:
                        if (kvpData.Value.IsList)
                            result += AddCounterRequirementList(requireKey, kvpData.Value.AsList,
                                model.counterRequirements);
                        else
                            result += AddCounterRequirement(requireKey, kvpData.Value, model.counterRequirements);

                        break;
                    case VariableTypes.Flag:
                        result += AddFlagRequirement(requireKey, kvpData.Value, model.flagRequirements);
                        break;
                    case VariableTypes.Value:
                        // String values accept a list like counters do. Flags have no list branch,
                        // so a list for a flag reaches AddFlagRequirement and fails as an
                        // incompatible type.
                        if (kvpData.Value.IsList)
                            result += AddValueRequirementList(requireKey, kvpData.Value.AsList, model.valueRequirements);
                        else
                            result += AddValueRequirement(requireKey, kvpData.Value, model.valueRequirements);

                        break;
                    case VariableTypes.Unknown:
                    default:
                        result += fsResult.Fail($"Missing or unknown require type for: {kvpData}");
                        break;
                }
            }

            if (result.Failed) Debug.LogError(result.FormattedMessages);
            return result;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override fsResult DoSerialize(Requirements model, Dictionary<string, fsData> serialized)
        {
            throw new NotSupportedException("Serialization is not supported");
        }

        /// <summary>
        /// A JSON integer leaves comparison null, and Utility.ParseComparison decides what null
        /// means. A string is split at the first character in Utility.NumberCharArray: for example,
        /// "&gt;=10" gives comparison "&gt;=" and value 10.
        /// </summary>
        private static fsResult AddCounterRequirement(string requireKey, fsData requireData,
            IDictionary<string, Func<int, bool>> counterRequirements)
        {
            int comparisonValue;
            string comparison = null;
            if (requireData.IsInt64)
            {
                // This cast is unchecked, so an integer outside the int range wraps rather than
                // failing like the string path.
                comparisonValue = (int) requireData.AsInt64;
            }
            else if (requireData.IsString)
            {
                var stringData = requireData.AsString;
                var numberStart = stringData.IndexOfAny(Utility.NumberCharArray);
                if (numberStart == -1)
                {
                    Debug.LogError($"No digit was found in {stringData}");
                    return fsResult.Fail($"No digit was found in {stringData}");
                }

                // Trailing non-digits or an overflow, e.g. "3a", fail the result. A sign before
                // the digits, as in "-3", counts as comparison text, not as part of the number.
                if (!int.TryParse(stringData.Substring(numberStart), out comparisonValue))
                {
                    Debug.LogError($"No number was found in {stringData}");
                    return fsResult.Fail($"No number was found in {stringData}");
                }
                if (numberStart > 0)
                    comparison = stringData.Substring(0, numberStart);
            }
            else
            {
                Debug.LogError($"No compatible type found: {requireData}");
                return fsResult.Fail($"No compatible type found: {requireData}");
            }

            var baseComparison = Utility.ParseComparison(comparison);
            // The predicate passes the variable's current value as the left operand and the parsed
            // number as the right one.
            Func<int, bool> function = value => baseComparison(value, comparisonValue);
            counterRequirements.Add(requireKey, function);
            return fsResult.Success;
        }

        /// <summary>
        /// For example, ["&gt;2", "&lt;5"] becomes a single predicate that holds only when both
        /// parts hold. An empty list gives a predicate that is always true, because All on an empty
        /// sequence returns true.
        /// </summary>
        private static fsResult AddCounterRequirementList(string requireKey, List<fsData> requireDataList,
            IDictionary<string, Func<int, bool>> counterRequirements)
        {
            var result = fsResult.Success;
            var functionList = new List<Func<int, bool>>();
            foreach (var requireData in requireDataList)
            {
                var comparisonFuncDictionary = new Dictionary<string, Func<int, bool>>(1);
                // A failing element returns the accumulated result at once, so the key gets no
                // predicate at all.
                var addResult = result += AddCounterRequirement(requireKey, requireData, comparisonFuncDictionary);
                if (addResult.Failed) return addResult;
                functionList.Add(comparisonFuncDictionary[requireKey]);
            }

            Func<int, bool> func = value => functionList.All(comparisonFunc => comparisonFunc(value));

            counterRequirements.Add(requireKey, func);
            return result;
        }

        /// <summary>
        /// The expected value can be a JSON bool or a string that bool.TryParse accepts, which
        /// includes "True" or "false" in any case. The predicate is true when the flag equals that
        /// value.
        /// </summary>
        private static fsResult AddFlagRequirement(string requireKey, fsData requireData,
            IDictionary<string, Func<bool, bool>> booleanRequirements)
        {
            bool comparisonValue;
            if (requireData.IsBool)
            {
                comparisonValue = requireData.AsBool;
            }
            else if (requireData.IsString)
            {
                if (!bool.TryParse(requireData.AsString, out comparisonValue))
                {
                    Debug.LogError($"Not a boolean: {requireData.AsString}");
                    return fsResult.Fail($"Not a boolean: {requireData.AsString}");
                }
            }
            else
            {
                Debug.LogError($"No compatible type found in: {requireData}");
                return fsResult.Fail($"No compatible type found in: {requireData}");
            }

            Func<bool, bool> function = value => value == comparisonValue;

            booleanRequirements.Add(requireKey, function);
            return fsResult.Success;
        }

        private static fsResult AddValueRequirement(string requireKey, fsData requireData,
            IDictionary<string, Func<string, bool>> stringRequirements)
        {
            if (requireData.IsString)
            {
                var requireString = requireData.AsString;
                // After "!=" is stripped, the predicate holds for anything other than the rest of
                // the text, including a null value. Without the prefix a null value never matches.
                // Both cases use string.Equals, which is case-sensitive and ordinal.
                if (requireString.StartsWith("!="))
                {
                    requireString = requireString.Substring(2);
                    stringRequirements.Add(requireKey, value => !(value?.Equals(requireString) ?? false));
                }
                else
                {
                    stringRequirements.Add(requireKey, value => value?.Equals(requireString) ?? false);
                }

                return fsResult.Success;
            }

            Debug.LogError($"Not a string: {requireData}");
            return fsResult.Fail($"Not a string: {requireData}");
        }

        /// <summary>
        /// Each element is parsed as its own requirement and the results are ANDed. For example,
        /// ["!=a", "!=b"] holds only when the value is neither "a" nor "b".
        /// </summary>
        private static fsResult AddValueRequirementList(string requireKey, List<fsData> requireDataList,
            IDictionary<string, Func<string, bool>> stringRequirements)
        {
            var result = fsResult.Success;
            var functionList = new List<Func<string, bool>>();
            foreach (var requireData in requireDataList)
            {
                var comparisonFuncDictionary = new Dictionary<string, Func<string, bool>>(1);
                var addResult = result += AddValueRequirement(requireKey, requireData, comparisonFuncDictionary);
                if (addResult.Failed) return addResult;
                functionList.Add(comparisonFuncDictionary[requireKey]);
            }

            Func<string, bool> func = value => functionList.All(comparisonFunc => comparisonFunc(value));

            stringRequirements.Add(requireKey, func);
            return result;
        }
    }
}
