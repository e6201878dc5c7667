using System;
using Newtonsoft.Json;

namespace WelmeVio.Serialization
{
    /// <summary>
    /// Reads objects back from the JSON they were saved as.
    /// </summary>
    public static class JsonSerializationHelper
    {
        /// <summary>
        /// The object of the given type that the JSON holds, seen as T; null settings take
        /// Json.NET's defaults.
        /// </summary>
        public static T FromJson<T>(Type type, string json, JsonSerializerSettings settings)
        {
            return (T)JsonConvert.DeserializeObject(json, type, settings);
        }
    }
}
