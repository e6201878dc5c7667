/*
 * Pairs a scheme type string and display name with a scheme instance. A list of these makes up a
 * destination descriptor's supported schemes.
 */
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.Core;
using WelmeVio.BA.IO;
using WelmeVio.Core;
using WelmeVio.Diagnostics;
using WelmeVio.Licensing;

namespace WelmeVio.BA.WebAPI.Models
{
	public class BackupSchemeDescriptor
	{
		public string BackupSchemeType { get; set; }
		public string BackupSchemeName { get; set; }
		public BackupScheme BackupScheme { get; set; }
	}
}
