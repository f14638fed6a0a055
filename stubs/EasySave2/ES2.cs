// Stands in for Easy Save 2: ES2, which saves values to files and loads them back. A path is a file name,
// taken under Application.persistentDataPath unless it is absolute, optionally followed by "?tag=NAME".
// A tagged value is one entry of the file, beside the file's other tags; an untagged Save replaces the
// whole file. Values are kept as JSON (through Newtonsoft.Json); SaveImage and LoadRaw deal in the
// file's bytes as they are (a PNG image).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ES2
{
	const string UntaggedKey = "";

	static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings {
		Converters = { new RectConverter() },
		DateParseHandling = DateParseHandling.None,
	});

	//==== Saving

	public static void Save<T>(T data, string identifier)
	{
		var id = new Identifier(identifier);
		JObject file = id.Tag != null ? ReadFile(id.FilePath) ?? new JObject() : new JObject();
		file[id.Tag ?? UntaggedKey] = data == null ? JValue.CreateNull() : JToken.FromObject(data, serializer);
		Directory.CreateDirectory(Path.GetDirectoryName(id.FilePath));
		File.WriteAllText(id.FilePath, file.ToString(Formatting.None));
	}

	public static void SaveImage(Texture2D texture, string identifier)
	{
		var id = new Identifier(identifier);
		Directory.CreateDirectory(Path.GetDirectoryName(id.FilePath));
		File.WriteAllBytes(id.FilePath, texture.EncodeToPNG());
	}

	//==== Loading

	public static T Load<T>(string identifier)
	{
		return LoadEntry(identifier).ToObject<T>(serializer);
	}

	public static T[] LoadArray<T>(string identifier)
	{
		return LoadEntry(identifier).ToObject<T[]>(serializer);
	}

	public static Dictionary<TKey, TValue> LoadDictionary<TKey, TValue>(string identifier)
	{
		return LoadEntry(identifier).ToObject<Dictionary<TKey, TValue>>(serializer);
	}

	public static byte[] LoadRaw(string identifier)
	{
		return File.ReadAllBytes(new Identifier(identifier).FilePath);
	}

	//==== Files

	public static bool Exists(string identifier)
	{
		var id = new Identifier(identifier);
		if (!File.Exists(id.FilePath)) return false;
		if (id.Tag == null) return true;
		var file = ReadFile(id.FilePath);
		return file != null && file.ContainsKey(id.Tag);
	}

	public static void Delete(string identifier)
	{
		var id = new Identifier(identifier);
		if (!File.Exists(id.FilePath)) return;
		if (id.Tag == null) {
			File.Delete(id.FilePath);
			return;
		}
		var file = ReadFile(id.FilePath);
		if (file != null && file.Remove(id.Tag)) {
			File.WriteAllText(id.FilePath, file.ToString(Formatting.None));
		}
	}

	static JToken LoadEntry(string identifier)
	{
		var id = new Identifier(identifier);
		var file = ReadFile(id.FilePath);
		if (file == null) {
			throw new IOException("ES2: " + id.FilePath + " holds no saved data");
		}
		JToken entry;
		if (!file.TryGetValue(id.Tag ?? UntaggedKey, out entry)) {
			throw new IOException("ES2: no tag '" + (id.Tag ?? UntaggedKey) + "' in " + id.FilePath);
		}
		return entry;
	}

	/// <summary>The file's entries, or null when it is missing or not a saved-values file.</summary>
	static JObject ReadFile(string path)
	{
		if (!File.Exists(path)) return null;
		try {
			using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None }) {
				return JToken.ReadFrom(reader) as JObject;
			}
		} catch (JsonException) {
			return null;
		}
	}

	struct Identifier
	{
		public readonly string FilePath;
		public readonly string Tag;

		public Identifier(string identifier)
		{
			string file = identifier;
			Tag = null;
			int query = identifier.IndexOf('?');
			if (query >= 0) {
				file = identifier.Substring(0, query);
				foreach (var parameter in identifier.Substring(query + 1).Split('&')) {
					if (parameter.StartsWith("tag=", StringComparison.Ordinal)) {
						Tag = parameter.Substring("tag=".Length);
					}
				}
			}
			FilePath = Path.IsPathRooted(file) ? file : Path.Combine(Application.persistentDataPath, file);
		}
	}

	/// <summary>A Rect as its four numbers.</summary>
	sealed class RectConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType) { return objectType == typeof(Rect); }

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var rect = (Rect)value;
			writer.WriteStartArray();
			writer.WriteValue(rect.x);
			writer.WriteValue(rect.y);
			writer.WriteValue(rect.width);
			writer.WriteValue(rect.height);
			writer.WriteEndArray();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var numbers = JArray.Load(reader);
			return new Rect((float)numbers[0], (float)numbers[1], (float)numbers[2], (float)numbers[3]);
		}
	}
}
