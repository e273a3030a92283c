/*
 * After deserialization, replaces any null public field of exact type List<T> with an empty list,
 * so a missing array in the JSON reads as empty.
 */
using FullSerializer;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace BririRel.Serialization.Processor
{
    public class AutoEmptyListIfNullProcessor<T> : fsObjectProcessor
    {
        public override Boolean CanProcess(Type type)
        {
            // Only the exact List<T> type matches. Fields declared as IList<T> or as a subclass
            // are not touched.
            return type.GetFields().Any(field => field.FieldType == typeof(List<T>));
        }

        public override void OnAfterDeserialize(Type storageType, Object instance)
        {
            foreach (var field in storageType.GetFields().Where(field => field.FieldType == typeof(List<T>)))
            {
                if (field.GetValue(instance) == null)
                    field.SetValue(instance, new List<T>());
            }
        }
    }
}
