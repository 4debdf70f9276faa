// Stand-in for the FullSerializer library: object graph <-> fsData by reflection, with the default rules the
// game's saved data needs (public fields, auto-properties, [SerializeField] fields, lists, arrays, dictionaries,
// enums by name, nullables, engine value types by their public fields) and converters named by [fsObject].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;

namespace FullSerializer
{
    public class fsSerializer
    {
        static readonly Dictionary<Type, List<KeyValuePair<string, FieldInfo>>> s_members = new Dictionary<Type, List<KeyValuePair<string, FieldInfo>>>();

        List<string> m_failures = new List<string>();

        sealed class Failure : Exception { public Failure(string message) : base(message) { } }

        public fsResult TrySerialize<T>(T instance, out fsData data)
        {
            try { data = Serialize(instance); return fsResult.Success; }
            catch (Exception e) { data = null; return fsResult.Fail(e.Message); }
        }

        public fsResult TryDeserialize<T>(fsData data, ref T instance)
        {
            object boxed = instance;
            var result = TryDeserialize(data, typeof(T), ref boxed);
            if (boxed is T || boxed == null) instance = boxed == null ? default(T) : (T)boxed;
            return result;
        }

        /// <summary>A member that cannot be read keeps its value and the rest is still read; the result then
        /// fails with the reasons, and the instance holds what was read.</summary>
        public fsResult TryDeserialize(fsData data, Type storageType, ref object instance)
        {
            m_failures = new List<string>();
            try { instance = Deserialize(data, storageType, instance); }
            catch (Exception e) { m_failures.Add(e.Message); }
            return m_failures.Count == 0 ? fsResult.Success : fsResult.Fail(string.Join("; ", m_failures.ToArray()));
        }

        /// <summary>A new object of the type: through its parameterless constructor, else without one.</summary>
        public static object CreateObject(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return FormatterServices.GetUninitializedObject(type);
        }

        static fsConverter ConverterFor(Type type)
        {
            var attrs = type.GetCustomAttributes(typeof(fsObjectAttribute), true);
            if (attrs.Length == 0 || ((fsObjectAttribute)attrs[0]).Converter == null) return null;
            return (fsConverter)Activator.CreateInstance(((fsObjectAttribute)attrs[0]).Converter, true);
        }

        static void Check(fsResult result) { if (result.Failed) throw new Failure(result.FormattedMessages); }

        fsData Serialize(object value)
        {
            if (value == null) return new fsData();
            var type = value.GetType();
            var converter = ConverterFor(type);
            if (converter != null)
            {
                fsData converted;
                Check(converter.TrySerialize(value, out converted, type));
                return converted;
            }
            if (value is string) return new fsData((string)value);
            if (value is bool) return new fsData((bool)value);
            if (type.IsEnum) return new fsData(value.ToString());
            if (value is float || value is double || value is decimal) return new fsData(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            if (value is char) return new fsData(value.ToString());
            if (type.IsPrimitive) return new fsData(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (value is DateTime) return new fsData(((DateTime)value).ToString("o", CultureInfo.InvariantCulture));

            // Dictionary keys here must be strings, enums or primitives, and KeyToString throws
            // for any other key. FullSerializer instead saves a dictionary whose keys do not
            // serialize to strings as a list of key and value pairs.
            if (value is IDictionary)
            {
                var result = fsData.CreateDictionary();
                foreach (DictionaryEntry entry in (IDictionary)value)
                    result.AsDictionary[KeyToString(entry.Key)] = Serialize(entry.Value);
                return result;
            }
            if (value is IList)
            {
                var result = fsData.CreateList();
                foreach (var item in (IEnumerable)value) result.AsList.Add(Serialize(item));
                return result;
            }

            var obj = fsData.CreateDictionary();
            foreach (var member in Members(type))
                obj.AsDictionary[member.Key] = Serialize(member.Value.GetValue(value));
            return obj;
        }

        object Deserialize(fsData data, Type storageType, object existing)
        {
            if (data == null || data.IsNull) return null;
            var type = Nullable.GetUnderlyingType(storageType) ?? storageType;

            var converter = ConverterFor(type);
            if (converter != null)
            {
                var instance = existing ?? converter.CreateInstance(data, type);
                Check(converter.TryDeserialize(data, ref instance, type));
                return instance;
            }
            if (type == typeof(string)) return data.AsString;
            if (type == typeof(bool)) return data.AsBool;
            if (type.IsEnum) return data.IsString ? Enum.Parse(type, data.AsString) : Enum.ToObject(type, data.AsInt64);
            if (type == typeof(char)) return data.AsString[0];
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(data.IsInt64 ? (object)data.AsInt64 : data.AsDouble, type, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime)) return DateTime.Parse(data.AsString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            // FullSerializer writes a "$type" entry when a value's runtime type differs from its
            // declared type, and it reads that entry back. This stub writes no such entry and
            // reads none, so a member declared as object fails here and other values come back as
            // their declared type.
            if (type == typeof(object)) throw new Failure("No type for " + fsJsonPrinter.CompressedJson(data));

            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                var types = ElementTypes(type, typeof(IDictionary<,>));
                var dict = (IDictionary)CreateObject(type);
                foreach (var pair in data.AsDictionary)
                    dict[KeyFromString(pair.Key, types[0])] = Deserialize(pair.Value, types[1], null);
                return dict;
            }
            if (type.IsArray)
            {
                var items = data.AsList;
                var array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(Deserialize(items[i], type.GetElementType(), null), i);
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                var itemType = ElementTypes(type, typeof(IList<>))[0];
                var list = (IList)CreateObject(type);
                foreach (var item in data.AsList) list.Add(Deserialize(item, itemType, null));
                return list;
            }

            var fields = data.AsDictionary;
            var result = existing != null && type.IsInstanceOfType(existing) ? existing : CreateObject(type);
            foreach (var member in Members(type))
            {
                fsData value;
                if (!fields.TryGetValue(member.Key, out value)) continue;
                try { member.Value.SetValue(result, Deserialize(value, member.Value.FieldType, member.Value.GetValue(result))); }
                catch (Exception e) { m_failures.Add(type.Name + "." + member.Key + ": " + e.Message); }
            }
            return result;
        }

        static string KeyToString(object key)
        {
            if (key is string) return (string)key;
            if (key is Enum || key.GetType().IsPrimitive) return Convert.ToString(key, CultureInfo.InvariantCulture);
            throw new Failure("Dictionary key of type " + key.GetType() + " cannot be saved");
        }

        static object KeyFromString(string key, Type keyType)
        {
            if (keyType == typeof(string)) return key;
            if (keyType.IsEnum) return Enum.Parse(keyType, key);
            return Convert.ChangeType(key, keyType, CultureInfo.InvariantCulture);
        }

        static Type[] ElementTypes(Type type, Type genericInterface)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == genericInterface) return type.GetGenericArguments();
            foreach (var i in type.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface) return i.GetGenericArguments();
            return genericInterface == typeof(IList<>) ? new[] { typeof(object) } : new[] { typeof(string), typeof(object) };
        }

        /// <summary>
        /// The saved members of a type by name: public fields, fields marked [SerializeField] and auto-properties
        /// with a public getter (through their backing field); [NonSerialized] fields are skipped. Engine value
        /// types (Vector3, Quaternion, Color32...) keep only their public fields.
        /// </summary>
        static List<KeyValuePair<string, FieldInfo>> Members(Type type)
        {
            List<KeyValuePair<string, FieldInfo>> members;
            lock (s_members)
                if (s_members.TryGetValue(type, out members)) return members;
            members = new List<KeyValuePair<string, FieldInfo>>();
            var names = new HashSet<string>();
            bool engineValue = type.IsValueType && type.Namespace == "UnityEngine";
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(flags))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), true) || field.Name.StartsWith("<")) continue;
                    if ((field.IsPublic || (!engineValue && field.IsDefined(typeof(UnityEngine.SerializeField), true))) && names.Add(field.Name))
                        members.Add(new KeyValuePair<string, FieldInfo>(field.Name, field));
                }
                if (engineValue) continue;
                foreach (var property in t.GetProperties(flags))
                {
                    if (property.GetIndexParameters().Length > 0 || property.GetGetMethod(false) == null) continue;
                    var backing = t.GetField("<" + property.Name + ">k__BackingField", flags);
                    if (backing != null && names.Add(property.Name))
                        members.Add(new KeyValuePair<string, FieldInfo>(property.Name, backing));
                }
            }
            lock (s_members) s_members[type] = members;
            return members;
        }
    }
}
