// Stand-in for the SimpleJson library (not rebuilt here): the calls src/ makes, handed to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJson
{
	public class JsonObject : Dictionary<string, object>
	{
		public override string ToString() => SimpleJson.SerializeObject(this);
	}

	public class JsonArray : List<object>
	{
		public override string ToString() => SimpleJson.SerializeObject(this);
	}

	public static class SimpleJson
	{
		public static string SerializeObject(object json) => JsonConvert.SerializeObject(json);

		/// <summary>Objects become JsonObject, arrays JsonArray, integers long, other numbers double.</summary>
		public static object DeserializeObject(string json)
		{
			using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
			{
				var token = JToken.ReadFrom(reader);
				// Bad or trailing JSON throws Newtonsoft's JsonReaderException here, unlike
				// SimpleJson, which throws a SerializationException for an invalid JSON string.
				if (reader.Read() && reader.TokenType != JsonToken.Comment)
					throw new JsonReaderException("Unexpected text after the JSON value.");
				return Convert(token);
			}
		}

		public static T DeserializeObject<T>(string json)
		{
			if (typeof(T) == typeof(object) || typeof(T).IsAssignableFrom(typeof(JsonObject)) || typeof(T).IsAssignableFrom(typeof(JsonArray)))
			{
				var value = DeserializeObject(json);
				return value is T t ? t : default(T);
			}
			return JsonConvert.DeserializeObject<T>(json);
		}

		/// <summary>Bad or null input gives defaultValue.</summary>
		public static T DeserializeObject<T>(string json, T defaultValue)
		{
			try
			{
				var value = DeserializeObject<T>(json);
				return value == null ? defaultValue : value;
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		static object Convert(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var obj = new JsonObject();
					foreach (var p in (JObject)token)
						obj[p.Key] = Convert(p.Value);
					return obj;
				case JTokenType.Array:
					var arr = new JsonArray();
					foreach (var item in (JArray)token)
						arr.Add(Convert(item));
					return arr;
				case JTokenType.Integer:
					var v = ((JValue)token).Value;
					return v is long ? v : System.Convert.ToDouble(v);
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
