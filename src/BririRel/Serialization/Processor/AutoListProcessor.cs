/*
 * Lets any List<> accept a single JSON value by wrapping it in a one-element array before
 * deserialization; for example "a" is read as ["a"].
 */
using FullSerializer;
using System;
using System.Collections.Generic;
namespace BririRel.Serialization.Processor
{
    public class AutoListProcessor : fsObjectProcessor
    {
        public override Boolean CanProcess(Type type)
        {
            return type.IsGenericType && (type.GetGenericTypeDefinition() == typeof (List<>));
        }

        public override void OnBeforeDeserialize(Type storageType, ref fsData data)
        {
            // Null is left alone, so the list still deserializes as null.
            if (data.IsList || data.IsNull)
                return;

            var objList = new List<fsData>();
            objList.Add(data);
            data = new fsData(objList);
        }
    }
}
