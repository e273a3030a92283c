// Stand-in for FullSerializer's fsSerializer (reflection-based JSON mapping; written from src/'s callers).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FullSerializer
{
    public class fsSerializer
    {
        /// <summary>
        /// Only these two metadata keys exist in this stub; FullSerializer also writes and reads
        /// $id, $ref and $version.
        /// </summary>
        private const string TypeKey = "$type", ContentKey = "$content";
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly ConcurrentDictionary<Type, Member[]> MemberCache = new ConcurrentDictionary<Type, Member[]>();
        private static readonly ConcurrentDictionary<string, Type> TypeCache = new ConcurrentDictionary<string, Type>();

        private readonly ConcurrentDictionary<Type, fsDirectConverter> _direct = new ConcurrentDictionary<Type, fsDirectConverter>();
        private readonly List<fsObjectProcessor> _processors = new List<fsObjectProcessor>();
        private readonly ConcurrentDictionary<Type, fsObjectProcessor[]> _processorCache = new ConcurrentDictionary<Type, fsObjectProcessor[]>();
        private readonly ConcurrentDictionary<Type, object> _instances = new ConcurrentDictionary<Type, object>();

        private sealed class Member
        {
            public string Name;
            public Type Type;
            public FieldInfo Field;
            public PropertyInfo Property;
            public object Get(object o) => Field != null ? Field.GetValue(o) : Property.GetValue(o);
            public void Set(object o, object v) { if (Field != null) Field.SetValue(o, v); else Property.SetValue(o, v); }
        }

        public void AddConverter(fsBaseConverter converter)
        {
            // A converter that is not an fsDirectConverter is rejected here, while
            // FullSerializer's AddConverter also accepts plain fsConverter subclasses.
            if (!(converter is fsDirectConverter direct)) throw new ArgumentException("Only fsDirectConverter is supported", nameof(converter));
            converter.Serializer = this;
            _direct[direct.ModelType] = direct;
        }

        public void AddProcessor(fsObjectProcessor processor)
        {
            lock (_processors) _processors.Add(processor);
            _processorCache.Clear();
        }

        public fsResult TrySerialize(Type storageType, object instance, out fsData data) => TrySerialize(storageType, null, instance, out data);

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result) => TryDeserialize(data, storageType, null, ref result);

        /// <summary>
        /// No object processor runs while serializing, unlike FullSerializer, which calls the
        /// processors' serialize hooks.
        /// </summary>
        internal fsResult TrySerialize(Type storageType, Type overrideConverterType, object instance, out fsData data)
        {
            var result = fsResult.Success;
            if (instance == null) data = fsData.Null;
            else
            {
                var type = instance.GetType();
                var converter = Converter(type, overrideConverterType);
                result = converter != null ? converter.TrySerialize(instance, out data, type) : Write(type, instance, out data);
                var declared = Nullable.GetUnderlyingType(storageType) ?? storageType;
                var native = type == typeof(string) || type == typeof(bool) || type == typeof(long) || type == typeof(double);
                if (type != declared && !(declared == typeof(object) && native))
                {
                    var wrapped = new Dictionary<string, fsData> { [TypeKey] = new fsData(type.FullName) };
                    if (data.IsDictionary) foreach (var entry in data.AsDictionary) wrapped[entry.Key] = entry.Value;
                    else wrapped[ContentKey] = data;
                    data = new fsData(wrapped);
                }
            }
            return result;
        }

        internal fsResult TryDeserialize(fsData data, Type storageType, Type overrideConverterType, ref object result)
        {
            var processors = Processors(storageType);
            foreach (var p in processors) p.OnBeforeDeserialize(storageType, ref data);
            var type = Nullable.GetUnderlyingType(storageType) ?? storageType;
            if (data == null || data.IsNull)
            {
                result = null;
                return type.IsValueType && type == storageType ? fsResult.Fail($"null is not a value of {storageType}") : fsResult.Success;
            }
            if (data.IsDictionary && data.AsDictionary.TryGetValue(TypeKey, out var typeData))
            {
                var named = typeData.IsString ? FindType(typeData.AsString) : null;
                if (named == null) return fsResult.Fail($"Unable to find the type {typeData}");
                if (!type.IsAssignableFrom(named)) return fsResult.Fail($"{named} is not a {type}");
                if (named != storageType) processors = processors.Concat(Processors(named)).Distinct().ToArray();
                type = named;
                var rest = new Dictionary<string, fsData>(data.AsDictionary);
                rest.Remove(TypeKey);
                data = rest.Count == 1 && rest.TryGetValue(ContentKey, out var content) ? content : new fsData(rest);
            }
            // An existing value of a fitting type is filled in place (its members missing from the data are kept).
            if (result != null && type != typeof(object) && type.IsInstanceOfType(result)) type = result.GetType();
            else result = null;

            fsResult r;
            var converter = Converter(type, overrideConverterType);
            if (converter != null)
            {
                if (result == null) result = converter.CreateInstance(data, type);
                r = converter.TryDeserialize(data, ref result, type);
            }
            else r = Read(data, type, ref result);

            if (r.Succeeded && result != null)
                foreach (var p in processors) p.OnAfterDeserialize(storageType, result);
            return r;
        }

        // Built-in mapping for values without a converter.
        private fsResult Write(Type type, object instance, out fsData data)
        {
            var result = fsResult.Success;
            switch (instance)
            {
                case string s: data = new fsData(s); return result;
                case bool b: data = new fsData(b); return result;
                case char c: data = new fsData(c.ToString()); return result;
                case Enum e: data = new fsData(e.ToString()); return result;
                case float f: data = new fsData(double.Parse(f.ToString("R", Inv), Inv)); return result;
                case double d: data = new fsData(d); return result;
                case decimal m: data = new fsData((double)m); return result;
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _:
                    data = new fsData(Convert.ToInt64(instance, Inv)); return result;
                case IDictionary dict:
                    var valueType = Generic(type, typeof(IDictionary<,>))?.GetGenericArguments()[1] ?? typeof(object);
                    var map = new Dictionary<string, fsData>();
                    foreach (DictionaryEntry entry in dict)
                    {
                        result += TrySerialize(valueType, null, entry.Value, out var item);
                        map[entry.Key is IFormattable fk ? fk.ToString(null, Inv) : entry.Key.ToString()] = item;
                    }
                    data = new fsData(map);
                    return result;
            }
            if (instance is IEnumerable items && (type.IsArray || Generic(type, typeof(ICollection<>)) != null || instance is IList))
            {
                var elementType = type.IsArray ? type.GetElementType() : Generic(type, typeof(ICollection<>))?.GetGenericArguments()[0] ?? typeof(object);
                var list = new List<fsData>();
                foreach (var item in items)
                {
                    result += TrySerialize(elementType, null, item, out var itemData);
                    list.Add(itemData);
                }
                data = new fsData(list);
                return result;
            }
            var members = new Dictionary<string, fsData>();
            foreach (var member in Members(type))
            {
                result += TrySerialize(member.Type, null, member.Get(instance), out var memberData);
                members[member.Name] = memberData;
            }
            data = new fsData(members);
            return result;
        }

        private fsResult Read(fsData data, Type type, ref object result)
        {
            fsResult Mismatch() => fsResult.Fail($"Cannot read {data} as {type}");
            if (type == typeof(object))
            {
                switch (data.Type)
                {
                    case fsDataType.String: result = data.AsString; return fsResult.Success;
                    case fsDataType.Boolean: result = data.AsBool; return fsResult.Success;
                    case fsDataType.Int64: result = data.AsInt64; return fsResult.Success;
                    case fsDataType.Double: result = data.AsDouble; return fsResult.Success;
                    default: type = data.IsList ? typeof(List<object>) : typeof(Dictionary<string, object>); result = null; break;
                }
            }
            if (type == typeof(string)) { if (!data.IsString) return Mismatch(); result = data.AsString; return fsResult.Success; }
            if (type == typeof(bool)) { if (!data.IsBool) return Mismatch(); result = data.AsBool; return fsResult.Success; }
            if (type == typeof(char)) { if (!data.IsString || data.AsString.Length != 1) return Mismatch(); result = data.AsString[0]; return fsResult.Success; }
            if (type.IsEnum)
            {
                if (data.IsInt64) { result = Enum.ToObject(type, data.AsInt64); return fsResult.Success; }
                if (data.IsString && TryParseEnum(type, data.AsString, out result)) return fsResult.Success;
                return fsResult.Fail($"{data} is not a name of {type}");
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (!data.IsInt64 && !data.IsDouble) return Mismatch();
                var integral = type != typeof(float) && type != typeof(double) && type != typeof(decimal);
                if (data.IsDouble && integral && Math.Floor(data.AsDouble) != data.AsDouble) return Mismatch();
                try { result = Convert.ChangeType(data.IsInt64 ? (object)data.AsInt64 : data.AsDouble, type, Inv); }
                catch (OverflowException) { return fsResult.Fail($"{data} is out of the range of {type}"); }
                return fsResult.Success;
            }

            var r = fsResult.Success;
            if (type.IsArray)
            {
                if (!data.IsList) return Mismatch();
                var elementType = type.GetElementType();
                var source = data.AsList;
                var array = Array.CreateInstance(elementType, source.Count);
                for (var i = 0; i < source.Count; i++)
                {
                    object item = null;
                    r += TryDeserialize(source[i], elementType, null, ref item);
                    if (item != null) array.SetValue(item, i);
                }
                result = array;
                return r;
            }
            var dictionaryType = Generic(type, typeof(IDictionary<,>));
            if (dictionaryType != null || typeof(IDictionary).IsAssignableFrom(type))
            {
                if (!data.IsDictionary) return Mismatch();
                var args = dictionaryType?.GetGenericArguments() ?? new[] { typeof(object), typeof(object) };
                if (result == null) result = CreateObject(type);
                if (!(result is IDictionary dict)) return fsResult.Fail($"Cannot create {type}");
                foreach (var entry in data.AsDictionary)
                {
                    if (!TryParseKey(entry.Key, args[0], out var key)) { r += fsResult.Fail($"Bad key '{entry.Key}' for {type}"); continue; }
                    var value = dict.Contains(key) ? dict[key] : null;
                    var itemResult = TryDeserialize(entry.Value, args[1], null, ref value);
                    r += itemResult;
                    if (itemResult.Succeeded || value != null || !args[1].IsValueType) dict[key] = value;
                }
                return r;
            }
            var collectionType = Generic(type, typeof(ICollection<>));
            if (collectionType != null || typeof(IList).IsAssignableFrom(type))
            {
                if (!data.IsList) return Mismatch();
                var elementType = collectionType?.GetGenericArguments()[0] ?? typeof(object);
                if (result == null) result = CreateObject(type);
                if (result == null) return fsResult.Fail($"Cannot create {type}");
                var add = collectionType != null ? collectionType.GetMethod("Add") : typeof(IList).GetMethod("Add");
                (collectionType ?? typeof(IList)).GetMethod("Clear").Invoke(result, null);
                foreach (var itemData in data.AsList)
                {
                    object item = null;
                    r += TryDeserialize(itemData, elementType, null, ref item);
                    add.Invoke(result, new[] { item });
                }
                return r;
            }

            if (!data.IsDictionary) return Mismatch();
            if (result == null) result = CreateObject(type);
            if (result == null) return fsResult.Fail($"Cannot create {type}");
            var values = data.AsDictionary;
            foreach (var member in Members(type))
            {
                if (!values.TryGetValue(member.Name, out var memberData)) continue;
                var value = member.Property == null || member.Property.GetMethod != null ? member.Get(result) : null;
                var memberResult = TryDeserialize(memberData, member.Type, null, ref value);
                r += memberResult;
                if (memberResult.Succeeded || value != null || !member.Type.IsValueType) member.Set(result, value);
            }
            return r;
        }

        private fsBaseConverter Converter(Type type, Type overrideConverterType)
        {
            var converterType = overrideConverterType ?? type.GetCustomAttribute<fsObjectAttribute>(false)?.Converter;
            if (converterType != null) return (fsBaseConverter)Instance(converterType);
            return _direct.TryGetValue(type, out var direct) ? direct : null;
        }

        private fsObjectProcessor[] Processors(Type type) => _processorCache.GetOrAdd(type, t =>
        {
            List<fsObjectProcessor> found;
            lock (_processors) found = _processors.Where(p => p.CanProcess(t)).ToList();
            var own = t.GetCustomAttribute<fsObjectAttribute>(false)?.Processor;
            if (own != null) found.Add((fsObjectProcessor)Instance(own));
            return found.ToArray();
        });

        private object Instance(Type type) => _instances.GetOrAdd(type, t =>
        {
            var made = Activator.CreateInstance(t, true);
            if (made is fsBaseConverter converter) converter.Serializer = this;
            return made;
        });

        // Public fields, [SerializeField]/[fsProperty] fields, [fsProperty] properties and public auto-properties,
        // base classes included; [fsIgnore]/[NonSerialized] and delegates skipped.
        private static Member[] Members(Type type) => MemberCache.GetOrAdd(type, t =>
        {
            var levels = new List<List<Member>>();
            var names = new HashSet<string>();
            for (var level = t; level != null && level != typeof(object); level = level.BaseType)
            {
                var members = new List<Member>();
                foreach (var field in level.GetFields(Declared))
                {
                    if (field.Name.Contains('<') || typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                    if (field.IsDefined(typeof(NonSerializedAttribute)) || field.IsDefined(typeof(fsIgnoreAttribute))) continue;
                    if (!field.IsPublic && !field.IsDefined(typeof(UnityEngine.SerializeField)) && !field.IsDefined(typeof(fsPropertyAttribute))) continue;
                    if (names.Add(field.Name)) members.Add(new Member { Name = field.Name, Type = field.FieldType, Field = field });
                }
                foreach (var property in level.GetProperties(Declared))
                {
                    if (property.GetIndexParameters().Length > 0 || property.SetMethod == null || property.GetMethod == null) continue;
                    if (property.IsDefined(typeof(fsIgnoreAttribute)) || typeof(Delegate).IsAssignableFrom(property.PropertyType)) continue;
                    var auto = property.GetMethod.IsPublic && level.GetField($"<{property.Name}>k__BackingField", Declared) != null;
                    if (!property.IsDefined(typeof(fsPropertyAttribute)) && !auto) continue;
                    if (names.Add(property.Name)) members.Add(new Member { Name = property.Name, Type = property.PropertyType, Property = property });
                }
                levels.Insert(0, members);
            }
            return levels.SelectMany(m => m).ToArray();
        });

        // Parameterless constructor of any visibility, else an uninitialized object; interfaces map to Dictionary/List.
        internal static object CreateObject(Type type)
        {
            if (type.IsInterface && type.IsGenericType)
            {
                var args = type.GetGenericArguments();
                type = (args.Length == 2 ? typeof(Dictionary<,>) : typeof(List<>)).MakeGenericType(args);
            }
            if (type.IsInterface || type.IsAbstract) return null;
            if (type.IsValueType) return Activator.CreateInstance(type);
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        private static Type Generic(Type type, Type definition)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == definition) return type;
            return type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition);
        }

        private static bool TryParseEnum(Type type, string name, out object value) =>
            Enum.TryParse(type, name, false, out value) || Enum.TryParse(type, name, true, out value);

        private static bool TryParseKey(string text, Type keyType, out object key)
        {
            key = null;
            if (keyType == typeof(string) || keyType == typeof(object)) { key = text; return true; }
            if (keyType.IsEnum) return TryParseEnum(keyType, text, out key);
            try { key = Convert.ChangeType(text, keyType, Inv); return true; }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { return false; }
        }

        private static Type FindType(string name) => TypeCache.GetOrAdd(name, n =>
            Type.GetType(n) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n)).FirstOrDefault(t => t != null));
    }
}
