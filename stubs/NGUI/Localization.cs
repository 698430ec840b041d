// Stand-in for NGUI's Localization (NGUI is not rebuilt here): entries come from the Resources
// text asset "Localization", CSV with a header "KEY,English,French,..." and one row per key.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	static Dictionary<string, string[]> mDictionary;
	static string[] mLanguages;
	static string mLanguage;

	static Localization() { Runner.Resetting += () => { mDictionary = null; mLanguages = null; mLanguage = null; }; }

	/// The languages of the data file's header, or null when there is no file.
	public static string[] knownLanguages { get { Load(); return mLanguages; } }

	public static string language
	{
		get { Load(); return mLanguage ?? (mLanguages != null && mLanguages.Length > 0 ? mLanguages[0] : "English"); }
		set { Load(); mLanguage = value; }
	}

	/// The entry for the key in the current language (the first language when it has no column),
	/// or the key itself when there is none.
	public static string Get(string key)
	{
		Load();
		string[] row;
		if (key == null || !mDictionary.TryGetValue(key, out row)) return key;
		int col = mLanguages != null ? System.Array.IndexOf(mLanguages, language) : -1;
		if (col < 0) col = 0;
		return col < row.Length && !string.IsNullOrEmpty(row[col]) ? row[col] : key;
	}

	static void Load()
	{
		if (mDictionary != null) return;
		mDictionary = new Dictionary<string, string[]>();
		TextAsset asset = Resources.Load("Localization") as TextAsset;
		if (asset == null) return;
		List<List<string>> rows = ParseCsv(asset.text.TrimStart('\uFEFF'));
		if (rows.Count == 0) return;
		mLanguages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
		for (int i = 1; i < rows.Count; ++i)
		{
			List<string> r = rows[i];
			if (r.Count < 2 || string.IsNullOrEmpty(r[0])) continue;
			mDictionary[r[0]] = r.GetRange(1, r.Count - 1).ConvertAll(v => v.Replace("\\n", "\n")).ToArray();
		}
	}

	// Comma separated, fields may be quoted ("" is a quote inside quotes, newlines allowed).
	static List<List<string>> ParseCsv(string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder sb = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			if (quoted)
			{
				if (c != '"') sb.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"') { sb.Append('"'); ++i; }
				else quoted = false;
			}
			else if (c == '"') quoted = true;
			else if (c == ',') { row.Add(sb.ToString()); sb.Length = 0; }
			else if (c == '\n' || c == '\r')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
				row.Add(sb.ToString()); sb.Length = 0;
				if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
				row = new List<string>();
			}
			else sb.Append(c);
		}
		row.Add(sb.ToString());
		if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
		return rows;
	}
}
