/*
 * Serializable component kinds; zero, the enum default, is Undefined.
 */
using System;

namespace WelmeVio.VSSInterop {
	[System.Serializable()]
	public enum ComponentType {
		Undefined = 0,
		Database = 1,
		Filegroup = 2
	}
}
