using Newtonsoft.Json;

namespace WelmeVio.Serialization
{
    /// <summary>
    /// An object as JSON text, for the logs.
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        /// forLogging leaves out the members marked JsonNotLogged (JsonLoggingSerializerSettings).
        /// </summary>
        public static string ToJson(this object obj, bool indented, bool forLogging)
        {
            JsonSerializerSettings settings = forLogging ? new JsonLoggingSerializerSettings() : new JsonSerializerSettings();
            return JsonConvert.SerializeObject(obj, indented ? Formatting.Indented : Formatting.None, settings);
        }
    }
}
