using System;
using Newtonsoft.Json;

/// <summary>
/// Reads and writes GameTime (and GameTime?) as the ISO 8601 string the server sends. A null or
/// empty string reads as null for GameTime? and as default for GameTime.
/// </summary>
public class GameTimeConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(GameTime) || objectType == typeof(GameTime?);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		bool nullable = (objectType == typeof(GameTime?));

		switch (reader.TokenType)
		{
		case JsonToken.Null:
			return nullable ? (object)null : default(GameTime);

		case JsonToken.Date:
			// The reader has already turned the string into a date.
			if (reader.Value is DateTimeOffset)
			{
				return new GameTime((DateTimeOffset)reader.Value);
			}
			DateTime date = (DateTime)reader.Value;
			if (date.Kind == DateTimeKind.Unspecified)
			{
				return new GameTime(new DateTimeOffset(date, GameTime.BaseTime.Offset));
			}
			return new GameTime(new DateTimeOffset(date));

		case JsonToken.String:
			string text = (string)reader.Value;
			if (string.IsNullOrEmpty(text))
			{
				return nullable ? (object)null : default(GameTime);
			}
			return GameTime.Parse(text);

		default:
			throw new JsonSerializationException("Unexpected token " + reader.TokenType + " for GameTime at " + reader.Path);
		}
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		if (value == null)
		{
			writer.WriteNull();
			return;
		}
		writer.WriteValue(((GameTime)value).ToString());
	}
}
