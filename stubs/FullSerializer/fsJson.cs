// Stand-in for the FullSerializer library: JSON text to fsData and back (the text work is done by Newtonsoft.Json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace FullSerializer
{
    public static class fsJsonParser
    {
        /// <summary>Parses the text; throws when it is not JSON.</summary>
        public static fsData Parse(string input)
        {
            fsData data;
            Parse(input, out data).AssertSuccess();
            return data;
        }

        public static fsResult Parse(string input, out fsData data)
        {
            data = null;
            if (string.IsNullOrEmpty(input)) return fsResult.Fail("No input");
            try
            {
                using (var reader = new JsonTextReader(new StringReader(input)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    if (!reader.Read()) return fsResult.Fail("No JSON value");
                    data = ReadValue(reader);
                    if (reader.Read() && reader.TokenType != JsonToken.Comment)
                        return fsResult.Fail("Text after the JSON value at " + reader.Path);
                }
                return fsResult.Success;
            }
            catch (JsonException e)
            {
                data = null;
                return fsResult.Fail(e.Message);
            }
        }

        static fsData ReadValue(JsonTextReader reader)
        {
            while (reader.TokenType == JsonToken.Comment) reader.Read();
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var dict = fsData.CreateDictionary();
                    while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                    {
                        if (reader.TokenType == JsonToken.Comment) continue;
                        var key = (string)reader.Value;
                        reader.Read();
                        dict.AsDictionary[key] = ReadValue(reader);
                    }
                    return dict;
                case JsonToken.StartArray:
                    var list = fsData.CreateList();
                    while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                    {
                        if (reader.TokenType == JsonToken.Comment) continue;
                        list.AsList.Add(ReadValue(reader));
                    }
                    return list;
                case JsonToken.Integer:
                    if (reader.Value is long) return new fsData((long)reader.Value);
                    return new fsData(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
                case JsonToken.Float: return new fsData(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
                case JsonToken.String: return new fsData((string)reader.Value);
                case JsonToken.Boolean: return new fsData((bool)reader.Value);
                case JsonToken.Null:
                case JsonToken.Undefined: return new fsData();
                default: throw new JsonReaderException("Unexpected " + reader.TokenType + " at " + reader.Path);
            }
        }
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data) { return Print(data, Formatting.None); }
        public static string PrettyJson(fsData data) { return Print(data, Formatting.Indented); }

        static string Print(fsData data, Formatting formatting)
        {
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(text) { Formatting = formatting })
                Write(writer, data ?? new fsData());
            return text.ToString();
        }

        static void Write(JsonTextWriter writer, fsData data)
        {
            switch (data.Type)
            {
                case fsDataType.Object:
                    writer.WriteStartObject();
                    foreach (var pair in data.AsDictionary)
                    {
                        writer.WritePropertyName(pair.Key);
                        Write(writer, pair.Value ?? new fsData());
                    }
                    writer.WriteEndObject();
                    break;
                case fsDataType.Array:
                    writer.WriteStartArray();
                    foreach (var item in data.AsList) Write(writer, item ?? new fsData());
                    writer.WriteEndArray();
                    break;
                // Json.NET's writer defaults to writing a NaN or infinite double as a quoted
                // string, unlike FullSerializer's own printer, which writes the bare word, so such
                // a value parses back as a String here rather than a Double.
                case fsDataType.Double: writer.WriteValue(data.AsDouble); break;
                case fsDataType.Int64: writer.WriteValue(data.AsInt64); break;
                case fsDataType.Boolean: writer.WriteValue(data.AsBool); break;
                case fsDataType.String: writer.WriteValue(data.AsString); break;
                default: writer.WriteNull(); break;
            }
        }
    }
}
