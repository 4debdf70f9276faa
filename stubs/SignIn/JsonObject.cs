// Stand-in for the sign-in SDK (LPI namespace): the JSON reader its callbacks' payloads are parsed with. The JSON text work hands on to Newtonsoft.Json.
using System;
using Newtonsoft.Json.Linq;

namespace LPI
{
	public static class JSonParser
	{
		public static JsonObject Parse(string json)
		{
			return new JsonObject(JToken.Parse(json));
		}
	}

	public class JsonObject
	{
		readonly JToken token;

		public JsonObject(JToken token)
		{
			this.token = token;
		}

		/// <summary>The member of that name, or null when this is not an object or has no such member.</summary>
		public JsonObject this[string key]
		{
			get
			{
				JObject o = token as JObject;
				JToken value = o == null ? null : o[key];
				return value == null ? null : new JsonObject(value);
			}
		}

		/// <summary>A string value as it is, anything else as its JSON text.</summary>
		public string GetRaw()
		{
			return token.Type == JTokenType.String ? (string)token : token.ToString(Newtonsoft.Json.Formatting.None);
		}

		public bool GetAsBool(out bool value)
		{
			value = false;
			if (token.Type == JTokenType.Boolean)
			{
				value = (bool)token;
				return true;
			}
			return token.Type == JTokenType.String && bool.TryParse((string)token, out value);
		}

		public void Print()
		{
			Console.WriteLine(token.ToString());
		}
	}
}
