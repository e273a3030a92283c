/*
 * FullSerializer converter that builds Definitions, the set of variable changes, from a JSON
 * object. For each key, the first character is classified by Utility.ParseVariableType and the
 * rest is the variable name. The value is then passed to a helper that adds one entry to the
 * matching dictionary of the model. Counter entries become Func<int,int> from an optional
 * manipulation prefix and an integer, and a list of them is chained into one function. Results
 * from all keys are combined into one fsResult and logged once, and writing back to data throws.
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
    public class DefinitionConverter : fsDirectConverter<Definitions>
    {
        public override object CreateInstance(fsData data, Type storageType)
        {
            return new Definitions();
        }

        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref Definitions model)
        {
            var result = fsResult.Success;
            foreach (var kvpData in data)
            {
                // The first character of the key is the type marker and everything after it is the
                // name stored in the dictionary.
                var typeChar = kvpData.Key[0];
                var definitionKey = kvpData.Key.Substring(1);
                switch (Utility.ParseVariableType(typeChar))
                {
                    case VariableTypes.Counter:
                        // A JSON list for a counter means several steps applied in order, combined
                        // by AddCounterDefinitionList.
                        if (kvpData.Value.IsList)
                            result += AddCounterDefinitionList(definitionKey, kvpData.Value.AsList,
                                model.counterDefinition);
                        else
                            result += AddCounterDefinition(definitionKey, kvpData.Value, model.counterDefinition);

                        break;
                    case VariableTypes.Flag:
                        result += AddFlagDefinition(definitionKey, kvpData.Value, model.flagDefinition);
                        break;
                    case VariableTypes.Value:
                        result += AddValueDefinition(definitionKey, kvpData.Value, model.valueDefinition);
                        break;
                    // A bad key does not stop the loop. Its failure is added and later keys are
                    // still parsed, so the model can come back partly filled alongside a failed
                    // result.
                    case VariableTypes.Unknown:
                    default:
                        result += fsResult.Fail($"Missing or unknown define type for: {kvpData}");
                        break;
                }
            }

            if (result.Failed) Debug.LogError(result.FormattedMessages);

            return result;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override fsResult DoSerialize(Definitions model, Dictionary<string, fsData> serialized)
        {
            throw new NotSupportedException("Serialization is not supported");
        }

        /// <summary>
        /// A JSON integer becomes the operand with no manipulation text. A string is split at the
        /// first character found in Utility.NumberCharArray: the text before it is the manipulation
        /// and the rest must parse as an int. For example, "+5" gives manipulation "+" and operand
        /// 5, while "5" leaves manipulation null. Utility.ParseManipulation decides what each
        /// manipulation text, including null, does.
        /// </summary>
        private static fsResult AddCounterDefinition(string definitionKey, fsData definitionData,
            IDictionary<string, Func<int, int>> counterDefinitions)
        {
            int definitionValue;
            string manipulation = null;
            if (definitionData.IsInt64)
            {
                // The cast is unchecked, so an integer outside the int range wraps instead of
                // failing as the string path does.
                definitionValue = (int) definitionData.AsInt64;
            }
            else if (definitionData.IsString)
            {
                var stringData = definitionData.AsString;
                var numberStart = stringData.IndexOfAny(Utility.NumberCharArray);
                if (numberStart == -1)
                {
                    Debug.LogError($"No digit was found in {definitionData}");
                    return fsResult.Fail($"No digit was found in {definitionData}");
                }

                // Any non-digit after the first digit, or an overflow, fails the result.
                if (!int.TryParse(stringData.Substring(numberStart), out definitionValue))
                {
                    Debug.LogError($"No number was found in {definitionData}");
                    return fsResult.Fail($"No number was found in {definitionData}");
                }
                if (numberStart > 0)
                    manipulation = stringData.Substring(0, numberStart);
            }
            else
            {
                Debug.LogError($"No compatible type found: {definitionData}");
                return fsResult.Fail($"No compatible type found: {definitionData}");
            }

            var baseManipulation = Utility.ParseManipulation(manipulation);
            // The closure captures the parsed operand and calls the manipulation with the
            // counter's current value first and the operand second.
            Func<int, int> function = value => baseManipulation(value, definitionValue);

            counterDefinitions.Add(definitionKey, function);
            return fsResult.Success;
        }

        /// <summary>
        /// Each element is parsed into a throwaway one-entry dictionary so AddCounterDefinition can
        /// be reused. The resulting functions are then chained in list order.
        /// </summary>
        private static fsResult AddCounterDefinitionList(string definitionKey, List<fsData> definitionDataList,
            IDictionary<string, Func<int, int>> counterDefinitions)
        {
            var result = fsResult.Success;
            var functionList = new List<Func<int, int>>();
            foreach (var definitionData in definitionDataList)
            {
                var manipulationFuncDictionary = new Dictionary<string, Func<int, int>>(1);
                // addResult is the running result including this element. A failure therefore
                // returns earlier messages too, and nothing is added to counterDefinitions for
                // this key.
                var addResult = result += AddCounterDefinition(definitionKey, definitionData, manipulationFuncDictionary);
                if (addResult.Failed) return addResult;

                functionList.Add(manipulationFuncDictionary[definitionKey]);
            }

            // With steps f then g the counter becomes g(f(start)). An empty list gives a function
            // that returns startValue unchanged.
            Func<int, int> function = startValue =>
                functionList.Aggregate(startValue, (currentValue, func) => func(currentValue));

            counterDefinitions.Add(definitionKey, function);
            return result;
        }

        private static fsResult AddFlagDefinition(string definitionKey, fsData definitionData,
            IDictionary<string, bool> flagDefinitions)
        {
            bool value;
            if (definitionData.IsBool)
            {
                value = definitionData.AsBool;
            }
            else if (definitionData.IsString)
            {
                if (!bool.TryParse(definitionData.AsString, out value))
                {
                    Debug.LogError($"Not a boolean: {definitionData.AsString}");
                    return fsResult.Fail($"Not a boolean: {definitionData.AsString}");
                }
            }
            else
            {
                Debug.LogError($"No compatible type found in: {definitionData}");
                return fsResult.Fail($"No compatible type found in: {definitionData}");
            }

            flagDefinitions.Add(definitionKey, value);
            return fsResult.Success;
        }

        private static fsResult AddValueDefinition(string definitionKey, fsData definitionData,
            IDictionary<string, string> valueDefinitions)
        {
            if (definitionData.IsString)
            {
                valueDefinitions.Add(definitionKey, definitionData.AsString);
                return fsResult.Success;
            }

            Debug.LogError($"Not a string: {definitionData}");
            return fsResult.Fail($"Not a string: {definitionData}");
        }
    }
}
