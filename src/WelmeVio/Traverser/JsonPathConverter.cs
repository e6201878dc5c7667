/*
 * Writes a Path as the JSON string from its ToString and reads it back through Path.FromString; a
 * non-string token makes the cast in ReadJson throw.
 */
using Newtonsoft.Json;
using System;

namespace WelmeVio.Traverser {
	public class JsonPathConverter : JsonConverter<Path> {
		public override void WriteJson (JsonWriter writer, Path value, JsonSerializer serializer)
		{
			writer.WriteValue(value.ToString());
		}
		public override Path ReadJson (JsonReader reader, Type objectType, Path existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			return Path.FromString((string)reader.Value);
		}
	}
}
