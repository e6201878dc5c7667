using System;

namespace WelmeVio.Licensing
{
	/// <summary>
	/// What the installation's configuration code says of the machine.
	/// </summary>
	[Flags]
	public enum ConfigurationFlags : short
	{
		None = 0,
		WorkstationOnly = 1
	}
}
