using System;
using System.Diagnostics;
using WelmeVio.BA.Help;
using WelmeVio.Help;

namespace WelmeVio.Windows.Forms
{
	/// <summary>
	/// Opens help pages in the browser.
	/// </summary>
	public static class HelpFile
	{
		/// <summary>
		/// Opens the page of the topic, a link the help dictionary gave; an empty topic opens
		/// the help's home page.
		/// </summary>
		public static void DisplayTopic(string topic)
		{
			if (string.IsNullOrEmpty(topic))
				topic = HelpFactory.GetHelpDictionary().Get(HelpDictionary.Main.home);
			Process.Start(topic);
		}
	}
}
