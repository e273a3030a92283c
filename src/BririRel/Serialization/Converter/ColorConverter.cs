/*
 * Reads a JSON string into a UnityEngine Color for FullSerializer, and cannot write one back. The
 * string may be a name in Utility.Colors, an HTML hex string or an rgb() string. A non-string
 * value or an unparsable string adds a failure to the result, leaves instance untouched, and is
 * logged before the result is returned.
 */
using System;
using UnityEngine;
using FullSerializer;

namespace BririRel.Serialization.Converter
{
    public class ColorConverter : fsDirectConverter
    {
        public override Type ModelType
        {
            get { return typeof (Color); }
        }

        public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType)
        {
            var result = fsResult.Success;
            if (!data.IsString)
            {
                result += fsResult.Fail($"Expected string in {data}");
            }
            else
            {
                var value = data.AsString;
                Color color;
                // The lookups short-circuit in this order, so a string found in Utility.Colors
                // never reaches the hex or rgb() parsers.
                if (Utility.Colors.TryGetValue(value, out color) || ColorUtility.TryParseHtmlString(value, out color) || Utility.TryParseRgb(value, out color))
                {
                    instance = color;
                }
                else
                {
                    result += fsResult.Fail($"Expected color hex or rgb() string");
                }
            }
            if (result.Failed)
                Debug.LogError(result.FormattedMessages);
            return result;
        }

        public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType)
        {
            throw new NotSupportedException();
        }
    }
}
