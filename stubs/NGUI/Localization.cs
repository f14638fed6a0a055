// Stand-in for NGUI's Localization: texts looked up by key for the chosen language. No text asset is
// in the repo, so the dictionary is empty and a key with no text gives the key itself.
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
		return string.Format(Get(key), parameters);
	}
}
