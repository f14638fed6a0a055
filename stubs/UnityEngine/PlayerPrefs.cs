// Stands in for the Unity engine: UnityEngine.PlayerPrefs, kept in a JSON file (PlayerPrefs.json) under
// Application.persistentDataPath. Changes are written by Save (and read back at the first use).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object s_Lock = new object();
		static Dictionary<string, JValue> s_Values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, JValue> Values
		{
			get
			{
				if (s_Values == null)
				{
					s_Values = new Dictionary<string, JValue>();
					string path = FilePath;
					if (File.Exists(path))
					{
						try
						{
							foreach (KeyValuePair<string, JToken> p in JObject.Parse(File.ReadAllText(path)))
								if (p.Value is JValue v) s_Values[p.Key] = v;
						}
						catch (Exception e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
					}
				}
				return s_Values;
			}
		}

		public static void SetInt(string key, int value) { lock (s_Lock) Values[key] = new JValue((long)value); }
		public static void SetFloat(string key, float value) { lock (s_Lock) Values[key] = new JValue((double)value); }
		public static void SetString(string key, string value) { lock (s_Lock) Values[key] = new JValue(value ?? ""); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			lock (s_Lock) return Values.TryGetValue(key, out JValue v) && v.Type == JTokenType.Integer ? (int)(long)v.Value : defaultValue;
		}
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			lock (s_Lock) return Values.TryGetValue(key, out JValue v) && v.Type == JTokenType.Float ? (float)(double)v.Value : defaultValue;
		}
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			lock (s_Lock) return Values.TryGetValue(key, out JValue v) && v.Type == JTokenType.String ? (string)v.Value : defaultValue;
		}

		public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (s_Lock) Values.Remove(key); }

		/// <summary>
		/// Only this call writes the file, so values set without a later Save are lost when the
		/// process ends, whereas Unity also saves PlayerPrefs by itself when the application quits.
		/// </summary>
		public static void Save()
		{
			lock (s_Lock)
			{
				JObject o = new JObject();
				foreach (KeyValuePair<string, JValue> p in Values) o[p.Key] = p.Value;
				File.WriteAllText(FilePath, o.ToString(Formatting.Indented));
			}
		}
	}
}
