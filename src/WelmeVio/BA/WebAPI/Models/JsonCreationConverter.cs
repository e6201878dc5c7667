/*
 * Base for Newtonsoft converters that only read JSON and choose which object to create before
 * filling it. ReadJson loads the current object into a JObject and asks the subclass's Create for
 * an instance. It then fills that instance through the serializer, using a reader over the JObject
 * that keeps the original reader's settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.CodeAnalysis;

namespace WelmeVio.BA.WebAPI.Models
{
	public abstract class JsonCreationConverter<T> : JsonConverter
	{
		protected abstract T Create(Type objectType, JObject jObject);
		/// <summary>
		/// When CanWrite is false, Newtonsoft serializes these types itself, so WriteJson is not
		/// used when writing.
		/// </summary>
		public override bool CanWrite => false;
		public override bool CanConvert(Type objectType)
		{
			return (typeof(T).IsAssignableFrom(objectType));
		}
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// A JSON null yields null without calling Create.
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}
			JObject jObject = JObject.Load(reader);
			T target = Create(objectType, jObject);
			// When Create returns null, for example for an unrecognized destination type, the read
			// fails with an exception instead of returning null.
			if (target == null)
			{
				throw new JsonSerializationException("Cannot deserialize object.");
			}
			// Populate fills the existing instance from the buffered JObject, so the converter is
			// not entered again for this object.
			using (JsonReader jObjectReader = this.CopyReaderForObject(reader, jObject))
			{
				serializer.Populate(jObjectReader, target);
			}
			return target;
		}
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException("JsonCreationConverter can only deserialize objects.");
		}
		/// <summary>
		/// Copies the settings that affect parsing, so dates, floats, culture and depth are read
		/// just as the original reader would read them.
		/// </summary>
		protected JsonReader CopyReaderForObject(JsonReader reader, JObject jObject)
		{
			JsonReader jObjectReader = jObject.CreateReader();
			jObjectReader.Culture = reader.Culture;
			jObjectReader.DateFormatString = reader.DateFormatString;
			jObjectReader.DateParseHandling = reader.DateParseHandling;
			jObjectReader.DateTimeZoneHandling = reader.DateTimeZoneHandling;
			jObjectReader.FloatParseHandling = reader.FloatParseHandling;
			jObjectReader.MaxDepth = reader.MaxDepth;
			jObjectReader.SupportMultipleContent = reader.SupportMultipleContent;
			return jObjectReader;
		}
	}
}
