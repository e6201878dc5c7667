/*
 * One log entry: a level written as its enum name, a category and the message text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace WelmeVio.BA.WebAPI.Models
{
	public class LogEvent
	{
		[JsonConverter(typeof(StringEnumConverter))]
		public LoggingLevel Level { get; set; }
		public String Category { get; set; }
		public String Message { get; set; }
	}
}
