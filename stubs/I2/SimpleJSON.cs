// Stand-in for the I2 Localization plug-in: its bundled small JSON reader (I2.Loc.SimpleJSON), a real parser.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace I2.Loc.SimpleJSON
{
    public static class JSON
    {
        /// <summary>Parses JSON text; returns null for empty or malformed text.</summary>
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            // Malformed text gives null here, while the SimpleJSON parser that ships with the
            // plug-in throws an exception for it.
            try
            {
                int pos = 0;
                JSONNode node = ReadValue(text, ref pos);
                SkipSpace(text, ref pos);
                return pos == text.Length ? node : null;
            }
            catch (FormatException) { return null; }
            catch (ArgumentOutOfRangeException) { return null; }
        }

        static void SkipSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
        }

        static void Expect(string s, ref int pos, char c)
        {
            SkipSpace(s, ref pos);
            if (pos >= s.Length || s[pos] != c) throw new FormatException("JSON: expected '" + c + "' at " + pos);
            pos++;
        }

        static JSONNode ReadValue(string s, ref int pos)
        {
            SkipSpace(s, ref pos);
            if (pos >= s.Length) throw new FormatException("JSON: unexpected end");
            char c = s[pos];
            if (c == '{')
            {
                var obj = new JSONClass();
                pos++;
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == '}') { pos++; return obj; }
                while (true)
                {
                    SkipSpace(s, ref pos);
                    string key = ReadString(s, ref pos);
                    Expect(s, ref pos, ':');
                    obj.Set(key, ReadValue(s, ref pos));
                    SkipSpace(s, ref pos);
                    if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                    Expect(s, ref pos, '}');
                    return obj;
                }
            }
            if (c == '[')
            {
                var arr = new JSONArray();
                pos++;
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == ']') { pos++; return arr; }
                while (true)
                {
                    arr.Add(ReadValue(s, ref pos));
                    SkipSpace(s, ref pos);
                    if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                    Expect(s, ref pos, ']');
                    return arr;
                }
            }
            if (c == '"') return new JSONData(ReadString(s, ref pos));
            int start = pos;
            while (pos < s.Length && ",]} \t\r\n".IndexOf(s[pos]) < 0) pos++;
            string word = s.Substring(start, pos - start);
            if (word == "null") return new JSONNull();
            if (word == "true" || word == "false") return new JSONData(word);
            double d;
            if (word.Length == 0 || !double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw new FormatException("JSON: bad value '" + word + "' at " + start);
            return new JSONData(word);
        }

        static string ReadString(string s, ref int pos)
        {
            Expect(s, ref pos, '"');
            var sb = new StringBuilder();
            while (true)
            {
                if (pos >= s.Length) throw new FormatException("JSON: unterminated string");
                char c = s[pos++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (pos >= s.Length) throw new FormatException("JSON: unterminated string");
                char e = s[pos++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
                        pos += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
        }
    }

    /// <summary>
    /// A node of parsed JSON. Reading a key or index that is not there gives a missing node, which
    /// compares equal to null, reads as a null string and as 0, so long paths never throw.
    /// </summary>
    public class JSONNode
    {
        public virtual JSONNode this[string key] { get { return new JSONMissing(); } }
        public virtual JSONNode this[int index] { get { return new JSONMissing(); } }
        public virtual int Count { get { return 0; } }
        public virtual string Value { get { return string.Empty; } }

        public int AsInt
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
            }
        }

        public JSONArray AsArray { get { return this as JSONArray; } }

        public static implicit operator string(JSONNode node)
        {
            return ReferenceEquals(node, null) ? null : node.Value;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = ReferenceEquals(a, null) || a is JSONMissing || a is JSONNull;
            bool bNull = ReferenceEquals(b, null) || b is JSONMissing || b is JSONNull;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return Value; }
    }

    public class JSONArray : JSONNode, IEnumerable
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index] : new JSONMissing(); }
        }

        public override int Count { get { return items.Count; } }
        internal void Add(JSONNode item) { items.Add(item); }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    class JSONClass : JSONNode
    {
        readonly Dictionary<string, JSONNode> items = new Dictionary<string, JSONNode>();
        readonly List<string> order = new List<string>();

        public override JSONNode this[string key]
        {
            get { JSONNode n; return items.TryGetValue(key, out n) ? n : new JSONMissing(); }
        }

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < order.Count ? items[order[index]] : new JSONMissing(); }
        }

        public override int Count { get { return items.Count; } }

        internal void Set(string key, JSONNode value)
        {
            if (!items.ContainsKey(key)) order.Add(key);
            items[key] = value;
        }
    }

    /// <summary>A string, number or boolean, kept as its text.</summary>
    class JSONData : JSONNode
    {
        readonly string value;
        internal JSONData(string value) { this.value = value; }
        public override string Value { get { return value; } }
    }

    class JSONNull : JSONNode
    {
        public override string Value { get { return null; } }
    }

    class JSONMissing : JSONNode
    {
        public override string Value { get { return null; } }
    }
}
