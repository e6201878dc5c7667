using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.Marketing
{
	/// <summary>
	/// The contact e-mail address given for attribution and whether one was asked for, kept as
	/// settings (the binding of IAttributionSettings in the Web API's kernel).
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.General)]
	public class AttributionSettings : SettingsBase, IAttributionSettings
	{
		[Setting]
		private string emailAddress = string.Empty;

		[Setting]
		private bool emailAddressRequested;

		public AttributionSettings()
		{
			LoadSettings();
		}

		public AttributionSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public string EmailAddress
		{
			get { return emailAddress; }
			set { emailAddress = value; }
		}

		public bool EmailAddressRequested
		{
			get { return emailAddressRequested; }
			set { emailAddressRequested = value; }
		}

		public void SaveSettings(string emailAddress, bool emailAddressRequested)
		{
			this.emailAddress = emailAddress;
			this.emailAddressRequested = emailAddressRequested;
			SaveSettings();
		}
	}
}
