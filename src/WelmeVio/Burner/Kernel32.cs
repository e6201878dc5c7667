/*
 * Windows kernel32 interop declarations: GetShortPathName, FormatMessage and the flag values
 * FormatMessage accepts. BurnerBase uses FormatMessage with FORMAT_MESSAGE_FROM_SYSTEM to turn an
 * error code into text.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace WelmeVio.Burner
{
	class Kernel32
	{
		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		public static extern int GetShortPathName(
			[MarshalAs(UnmanagedType.LPTStr)] 
			string path,
			[MarshalAs(UnmanagedType.LPTStr)] 
			StringBuilder shortPath, 
			int shortPathLength 
			); 

		public enum FormatMessageFlags
		{
			FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100,
			FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200, 
			FORMAT_MESSAGE_FROM_STRING = 0x00000400, 
			FORMAT_MESSAGE_FROM_HMODULE = 0x00000800, 
			FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000, 
			FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000,
		}

		/// <summary>
		/// lSize is the buffer capacity in characters. The return value is the count written, or 0
		/// on failure.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern int FormatMessage(
			int lFlags,
			IntPtr lSource,
			int lMessageId,
			int lLanguageId,
			StringBuilder sBuffer,
			int lSize,
			IntPtr lArguments);

	}
}
