/*
 * Writes a CultureInfo to a file as JSON with Newtonsoft.Json and reads one back, each call
 * opening and closing its own stream.
 */
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace WelmeVio.Globalization
{
	public static class CultureInfoHelper
	{
		#region Extension Methods
		public static void Serialize(this CultureInfo cultureInfo, string fullFilePath)
		{
			JsonSerializer serializer = new JsonSerializer();

			using (StreamWriter sw = new StreamWriter(fullFilePath))
			using (JsonWriter writer = new JsonTextWriter(sw))
				serializer.Serialize(writer, cultureInfo);
		}

		/// <summary>
		/// The instance this extends is not read; the result comes only from the file, and is null
		/// when what is read is not a CultureInfo.
		/// </summary>
		public static CultureInfo Deserialize(this CultureInfo cultureInfo, string fullFilePath)
		{
			CultureInfo deserializedCultureInfo = null;
			JsonSerializer serializer = new JsonSerializer();

			using (StreamReader sr = new StreamReader(fullFilePath))
			using (JsonReader reader = new JsonTextReader(sr))
				deserializedCultureInfo = serializer.Deserialize(reader, typeof(CultureInfo)) as CultureInfo;

			return deserializedCultureInfo;
		}
		#endregion
	}
}
