/*
 * Marks a file that was not restored because its file catalogue is missing. The fixed, localized
 * text comes from a setting loaded once in the static constructor.
 */
using System;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;

namespace WelmeVio.Restore.RestoreErrors
{
	[Serializable]
	public class MissingCatalogueForSingleFileError : RestoreError
	{
        [LocalizedSetting]
        static string lsErrorMessage = "File not restored due to missing file catalogue";

		public MissingCatalogueForSingleFileError()
		{
		}

		static MissingCatalogueForSingleFileError()
		{
			LocalizedSettings.Load(typeof(MissingCatalogueForSingleFileError));
		}

		public override string Message
		{
			get
			{
				return MissingCatalogueForSingleFileError.lsErrorMessage;
			}
		}
	}
}
