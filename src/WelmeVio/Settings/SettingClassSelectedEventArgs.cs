/*
 * Event data that carries the one Type a user chose for settings.
 */
using System;

namespace WelmeVio.Settings
{
	[Serializable]
	public class SettingClassSelectedEventArgs : EventArgs
	{
		public readonly Type Type;

		public SettingClassSelectedEventArgs( Type type )
		{
			Type = type;
		}
	}
}
