// Stand-in for NGUI's Localization: texts looked up by key for the chosen language. No text asset is
// in the repo, so the dictionary is empty and a key with no text gives the key itself; formatted, the key
// is followed by the values it was given, so that they are shown.
using System.Collections.Generic;

public static class Localization
{
	static string mLanguage;
	static Dictionary<string, string> mDictionary = new Dictionary<string, string>();

	public static string language
	{
		get { return mLanguage; }
		set { mLanguage = value; }
	}

	public static bool Exists(string key)
	{
		return key != null && mDictionary.ContainsKey(key);
	}

	public static string Get(string key)
	{
		if (string.IsNullOrEmpty(key)) return null;
		string val;
		return mDictionary.TryGetValue(key, out val) ? val : key;
	}

	public static string Format(string key, params object[] parameters)
	{
		if (!Exists(key) && parameters != null && parameters.Length > 0) return Get(key) + " " + string.Join(" ", parameters);
		return string.Format(Get(key), parameters);
	}
}
