using System;
using System.Collections;
using WelmeVio.Config;
using WelmeVio.Settings;
using WelmeVio.Globalization;

namespace WelmeVio.DB
{
	[Serializable]
	public class RestoreOptions
	{
		private string					instance;
		private string					database;
		private ArrayList				restoreOptions;
		private RestoreOption			currentOption;
		private ISqlAuth				auth;

		public string Instance
		{
			get { return instance; }
		}
		public string Database
		{
			get { return database; }
		}
		public ISqlAuth Auth
		{
			get { return auth; }
		}
		public RestoreOption[] Options
		{
			get { return (RestoreOption[]) restoreOptions.ToArray(typeof(RestoreOption)); }
		}

		/// <summary>
		/// just for serialization support...don't call
		/// </summary>
		protected RestoreOptions()
		{
		}
		internal RestoreOptions(string instance, ISqlAuth auth, string database)
		{
			this.instance	= instance;
			this.auth		= auth;
			this.database	= database;

			restoreOptions	= new ArrayList();
		}

		/// <summary>
		/// Files must arrive oldest first. Anything before the first full backup is ignored, and
		/// each full backup begins a new option.
		/// </summary>
		public void AddFile(BackupFileSpecification spec)
		{
			// if we've found the first required file, set it up
			if (spec.Type == BackupType.Full)
			{
				currentOption = new RestoreOption(instance, auth, database);
				restoreOptions.Add(currentOption);
			}
			else
				// otherwise, if we haven't found a full backup, we're not interested in this backup
				if (currentOption == null)
					return;

			// if this file is a differential
			if (spec.Type == BackupType.Differential)
				// and  we already have a diff or t-logs in this option, 
				if (currentOption.HasDiff || currentOption.HasTLog)
				{
					// must create a new restore option for this differential
					currentOption = new RestoreOption(currentOption);
					restoreOptions.Add(currentOption);
				}

			// add this file
			currentOption.Add(spec);
		}

		public RestoreOptionsNavigator CreateNavigator()
		{
			RestoreOption[] options = (RestoreOption[]) restoreOptions.ToArray(typeof(RestoreOption));
			return new RestoreOptionsNavigator(instance, database, options);
		}

	}
}
