// Stands in for the Prime31 plug-ins' JSON helpers: Prime31.JsonExtensions. listFromJson parses a JSON
// array (through Newtonsoft.Json) into a list of plain values: strings, numbers, booleans and null, with
// nested arrays as lists and objects as dictionaries.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prime31
{
	public static class JsonExtensions
	{
		public static List<object> listFromJson(this string json)
		{
			// Strings stay strings: no date parsing.
			var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
			return (List<object>)ToPlain(JArray.Load(reader));
		}

		static object ToPlain(JToken token)
		{
			switch (token.Type) {
				case JTokenType.Array:
					var list = new List<object>();
					foreach (var item in (JArray)token) {
						list.Add(ToPlain(item));
					}
					return list;
				case JTokenType.Object:
					var dictionary = new Dictionary<string, object>();
					foreach (var property in ((JObject)token).Properties()) {
						dictionary[property.Name] = ToPlain(property.Value);
					}
					return dictionary;
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
