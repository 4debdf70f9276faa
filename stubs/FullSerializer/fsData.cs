// Stand-in for the FullSerializer library: the JSON value tree (fsData) and its kinds.
using System;
using System.Collections.Generic;

namespace FullSerializer
{
    public enum fsDataType { Array, Object, Double, Int64, Boolean, String, Null }

    public sealed class fsData
    {
        object m_value;

        public fsData() { m_value = null; }
        public fsData(bool value) { m_value = value; }
        public fsData(double value) { m_value = value; }
        public fsData(long value) { m_value = value; }
        public fsData(string value) { m_value = value; }
        public fsData(Dictionary<string, fsData> value) { m_value = value; }
        public fsData(List<fsData> value) { m_value = value; }

        public static fsData CreateDictionary() { return new fsData(new Dictionary<string, fsData>(StringComparer.Ordinal)); }
        public static fsData CreateList() { return new fsData(new List<fsData>()); }

        public fsDataType Type
        {
            get
            {
                if (m_value == null) return fsDataType.Null;
                if (m_value is bool) return fsDataType.Boolean;
                if (m_value is double) return fsDataType.Double;
                if (m_value is long) return fsDataType.Int64;
                if (m_value is string) return fsDataType.String;
                if (m_value is List<fsData>) return fsDataType.Array;
                return fsDataType.Object;
            }
        }

        public bool IsNull { get { return m_value == null; } }
        public bool IsString { get { return m_value is string; } }
        public bool IsInt64 { get { return m_value is long; } }

        public Dictionary<string, fsData> AsDictionary { get { return Cast<Dictionary<string, fsData>>(); } }
        public List<fsData> AsList { get { return Cast<List<fsData>>(); } }
        public string AsString { get { return Cast<string>(); } }
        public long AsInt64 { get { return Cast<long>(); } }
        public double AsDouble { get { return Cast<double>(); } }
        public bool AsBool { get { return Cast<bool>(); } }

        T Cast<T>()
        {
            if (m_value is T) return (T)m_value;
            throw new InvalidCastException("fsData holds " + Type + ", not " + typeof(T).Name);
        }
    }
}
