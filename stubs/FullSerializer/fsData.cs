// Stand-in for FullSerializer's fsData, fsDataType, fsJsonParser and fsJsonPrinter (JSON values; written from src/'s callers, parsing handed on to Newtonsoft.Json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace FullSerializer
{
    public enum fsDataType { Array, Object, Double, Int64, Boolean, String, Null }

    /// <summary>
    /// In this stub, fsData compares by reference, whereas FullSerializer's fsData overrides Equals
    /// and == to compare contents.
    /// </summary>
    public sealed class fsData
    {
        private readonly object _value;

        public fsData() { }
        public fsData(bool boolean) { _value = boolean; }
        public fsData(double f) { _value = f; }
        public fsData(long i) { _value = i; }
        public fsData(string str) { _value = str; }
        public fsData(Dictionary<string, fsData> dict) { _value = dict; }
        public fsData(List<fsData> list) { _value = list; }

        public static readonly fsData Null = new fsData();

        public fsDataType Type => _value switch
        {
            null => fsDataType.Null,
            bool _ => fsDataType.Boolean,
            double _ => fsDataType.Double,
            long _ => fsDataType.Int64,
            string _ => fsDataType.String,
            Dictionary<string, fsData> _ => fsDataType.Object,
            _ => fsDataType.Array,
        };

        public bool IsNull => _value == null;
        public bool IsDouble => _value is double;
        public bool IsInt64 => _value is long;
        public bool IsBool => _value is bool;
        public bool IsString => _value is string;
        public bool IsDictionary => _value is Dictionary<string, fsData>;
        public bool IsList => _value is List<fsData>;

        // An integer is also accepted as a double (JSON "fade": 1).
        public double AsDouble => _value is long l ? l : Cast<double>();
        public long AsInt64 => Cast<long>();
        public bool AsBool => Cast<bool>();
        public string AsString => Cast<string>();
        public Dictionary<string, fsData> AsDictionary => Cast<Dictionary<string, fsData>>();
        public List<fsData> AsList => Cast<List<fsData>>();

        private T Cast<T>()
        {
            if (_value is T t) return t;
            throw new InvalidCastException($"Unable to cast <{this}> (with type = {Type}) to type {typeof(T)}");
        }

        public override string ToString() => fsJsonPrinter.CompressedJson(this);
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data)
        {
            var sb = new StringBuilder();
            Write(sb, data);
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, fsData data)
        {
            switch (data.Type)
            {
                case fsDataType.Null: sb.Append("null"); break;
                case fsDataType.Boolean: sb.Append(data.AsBool ? "true" : "false"); break;
                case fsDataType.Int64: sb.Append(data.AsInt64.ToString(CultureInfo.InvariantCulture)); break;
                case fsDataType.Double: sb.Append(JsonConvert.ToString(data.AsDouble)); break;
                case fsDataType.String: sb.Append(JsonConvert.ToString(data.AsString)); break;
                case fsDataType.Array:
                    sb.Append('[');
                    var first = true;
                    foreach (var item in data.AsList)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Write(sb, item);
                    }
                    sb.Append(']');
                    break;
                default:
                    sb.Append('{');
                    first = true;
                    foreach (var entry in data.AsDictionary)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        sb.Append(JsonConvert.ToString(entry.Key)).Append(':');
                        Write(sb, entry.Value);
                    }
                    sb.Append('}');
                    break;
            }
        }
    }

    public static class fsJsonParser
    {
        // Accepts comments and trailing commas; numbers without '.', 'e' or 'E' are Int64, others Double.
        // Throws on malformed JSON.
        public static fsData Parse(string input)
        {
            using var reader = new JsonTextReader(new StringReader((input ?? "").TrimStart('\uFEFF')))
            {
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Double,
            };
            Next(reader);
            var data = ReadValue(reader);
            while (reader.Read())
                if (reader.TokenType != JsonToken.Comment)
                    throw new JsonReaderException($"Unexpected content after the JSON value at line {reader.LineNumber}");
            return data;
        }

        private static JsonToken Next(JsonTextReader reader)
        {
            do
            {
                if (!reader.Read()) throw new JsonReaderException("Unexpected end of JSON input");
            } while (reader.TokenType == JsonToken.Comment);
            return reader.TokenType;
        }

        private static fsData ReadValue(JsonTextReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var dict = new Dictionary<string, fsData>();
                    while (Next(reader) != JsonToken.EndObject)
                    {
                        var key = (string)reader.Value;
                        Next(reader);
                        dict[key] = ReadValue(reader);
                    }
                    return new fsData(dict);
                case JsonToken.StartArray:
                    var list = new List<fsData>();
                    while (Next(reader) != JsonToken.EndArray) list.Add(ReadValue(reader));
                    return new fsData(list);
                case JsonToken.Integer:
                    return reader.Value is long l ? new fsData(l)
                        : new fsData(double.Parse(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
                case JsonToken.Float: return new fsData(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
                case JsonToken.String: return new fsData((string)reader.Value);
                case JsonToken.Boolean: return new fsData((bool)reader.Value);
                case JsonToken.Null:
                case JsonToken.Undefined: return fsData.Null;
                default: throw new JsonReaderException($"Unexpected token {reader.TokenType} at line {reader.LineNumber}");
            }
        }
    }
}
