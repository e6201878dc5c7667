using System;

namespace WelmeVio.Drawing.Printing
{
	/// <summary>
	/// The printers winspool's EnumPrinters lists (its Flags argument).
	/// </summary>
	[Flags]
	public enum PrinterEnumFlags : uint
	{
		PRINTER_ENUM_NAME = 0x00000008,
		PRINTER_ENUM_SHARED = 0x00000020,
	}
}
