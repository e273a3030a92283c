// Stand-in for FullSerializer's converter, processor and attribute types (written from src/'s callers).
using System;
using System.Collections.Generic;

namespace FullSerializer
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class fsObjectAttribute : Attribute
    {
        public Type Converter;
        public Type Processor;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class fsPropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class fsIgnoreAttribute : Attribute { }

    public abstract class fsObjectProcessor
    {
        /// <summary>
        /// Returns false unless overridden, whereas FullSerializer's base method throws
        /// NotImplementedException. FullSerializer's serialize hooks and
        /// OnBeforeDeserializeAfterInstanceCreation have no counterpart in this stub.
        /// </summary>
        public virtual bool CanProcess(Type type) => false;
        public virtual void OnBeforeDeserialize(Type storageType, ref fsData data) { }
        public virtual void OnAfterDeserialize(Type storageType, object instance) { }
    }

    public abstract class fsBaseConverter
    {
        public fsSerializer Serializer;

        /// <summary>
        /// Creates an instance of storageType through fsSerializer.CreateObject, while
        /// FullSerializer's base returns storageType itself unless a converter overrides it.
        /// </summary>
        public virtual object CreateInstance(fsData data, Type storageType) => fsSerializer.CreateObject(storageType);
        public abstract fsResult TrySerialize(object instance, out fsData serialized, Type storageType);
        public abstract fsResult TryDeserialize(fsData data, ref object instance, Type storageType);

        protected fsResult CheckType(fsData data, fsDataType type) =>
            data.Type == type ? fsResult.Success : fsResult.Fail($"{GetType().Name} expected {type} but got {data.Type} in {data}");

        protected fsResult CheckKey(Dictionary<string, fsData> data, string key, out fsData subitem) =>
            data.TryGetValue(key, out subitem) ? fsResult.Success : fsResult.Fail($"{GetType().Name} requires a <{key}> key in the data {new fsData(data)}");

        // A missing key fails and gives default(TMember).
        protected fsResult DeserializeMember<TMember>(Dictionary<string, fsData> data, Type overrideConverterType, string name, out TMember value)
        {
            value = default;
            if (!data.TryGetValue(name, out var memberData)) return fsResult.Fail($"Unable to find member \"{name}\"");
            object storage = null;
            var result = Serializer.TryDeserialize(memberData, typeof(TMember), overrideConverterType, ref storage);
            if (storage is TMember typed) value = typed;
            return result;
        }
    }

    public abstract class fsDirectConverter : fsBaseConverter
    {
        public abstract Type ModelType { get; }
    }

    public abstract class fsDirectConverter<TModel> : fsDirectConverter
    {
        public override Type ModelType => typeof(TModel);

        public sealed override fsResult TrySerialize(object instance, out fsData serialized, Type storageType)
        {
            var dict = new Dictionary<string, fsData>();
            var result = DoSerialize((TModel)instance, dict);
            serialized = new fsData(dict);
            return result;
        }

        public sealed override fsResult TryDeserialize(fsData data, ref object instance, Type storageType)
        {
            var result = CheckType(data, fsDataType.Object);
            if (result.Failed) return result;
            var model = (TModel)instance;
            result += DoDeserialize(data.AsDictionary, ref model);
            instance = model;
            return result;
        }

        protected abstract fsResult DoSerialize(TModel model, Dictionary<string, fsData> serialized);
        protected abstract fsResult DoDeserialize(Dictionary<string, fsData> data, ref TModel model);
    }
}
