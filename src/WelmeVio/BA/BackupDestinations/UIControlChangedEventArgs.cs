using System;

namespace WelmeVio.BA.BackupDestinations
{
	/// <summary>
	/// The UI property that changed, by name, and its new value.
	/// </summary>
	public class UIControlChangedEventArgs : EventArgs
	{
		public UIControlChangedEventArgs(string propertyName, object propertyValue)
		{
			PropertyName = propertyName;
			PropertyValue = propertyValue;
		}

		public string PropertyName { get; private set; }
		public object PropertyValue { get; private set; }
	}
}
