/*
 * Thin wrappers over SimpleJson. The list and dictionary readers never return null: they give an
 * empty collection for null or empty text, or when deserializing yields null.
 */
using System.Collections.Generic;
using SimpleJson;

public static class JsonHelper
{
	public static string ToJson(object dictionary)
	{
		return SimpleJson.SimpleJson.SerializeObject(dictionary);
	}

	public static List<object> ListFromJson(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return new List<object>();
		}
		return SimpleJson.SimpleJson.DeserializeObject<List<object>>(text) ?? new List<object>();
	}

	public static Dictionary<string, object> DictionaryFromJson(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return new Dictionary<string, object>();
		}
		return SimpleJson.SimpleJson.DeserializeObject<Dictionary<string, object>>(text) ?? new Dictionary<string, object>();
	}

	/// <summary>
	/// Unlike the typed readers, this passes the text straight to SimpleJson, so null or empty
	/// input is handled by the library.
	/// </summary>
	public static object ObjectFromJson(string text)
	{
		return SimpleJson.SimpleJson.DeserializeObject(text);
	}
}
