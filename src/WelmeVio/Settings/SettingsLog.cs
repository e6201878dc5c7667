using System;
using System.Diagnostics;

namespace WelmeVio.Settings
{
	/// <summary>
	/// Where the settings classes report the sections they cannot read or write.
	/// </summary>
	internal static class SettingsLog
	{
		public static void LogError(string title, Exception e)
		{
			Trace.TraceError("{0}: {1}", title, e);
		}
	}
}
