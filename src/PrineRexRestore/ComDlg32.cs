using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WelmeVio.IO
{
	/// <summary>
	/// The Windows common Save As dialog called straight from comdlg32.dll, for Server Core, where
	/// the .NET dialog (which needs the shell) can't open.
	/// </summary>
	public class ComDlg32
	{
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private class OpenFileName
		{
			public int structSize = Marshal.SizeOf(typeof(OpenFileName));
			public IntPtr owner = IntPtr.Zero;
			public IntPtr instance = IntPtr.Zero;
			public string filter;
			public IntPtr customFilter = IntPtr.Zero;
			public int maxCustomFilter;
			public int filterIndex = 1;
			public IntPtr file;
			public int maxFile;
			public string fileTitle;
			public int maxFileTitle;
			public string initialDir;
			public string title;
			public int flags;
			public short fileOffset;
			public short fileExtension;
			public string defExt;
			public IntPtr custData = IntPtr.Zero;
			public IntPtr hook = IntPtr.Zero;
			public string templateName;
			public IntPtr reservedPtr = IntPtr.Zero;
			public int reservedInt;
			public int flagsEx;
		}

		[DllImport("comdlg32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool GetSaveFileName([In, Out] OpenFileName ofn);

		private const int OFN_OVERWRITEPROMPT = 0x00000002;
		private const int OFN_PATHMUSTEXIST = 0x00000800;
		private const int MaxPath = 32768;

		public string FileName { get; set; }
		public string Title { get; set; }
		public string DefaultExt { get; set; }
		/// <summary>
		/// As the .NET dialogs take it: "Text files (*.txt)|*.txt".
		/// </summary>
		public string Filter { get; set; }

		public DialogResult ShowSaveFileDialog()
		{
			var ofn = new OpenFileName();
			ofn.filter = (Filter ?? string.Empty).Replace('|', '\0') + "\0\0";
			ofn.title = Title;
			ofn.defExt = DefaultExt;
			ofn.flags = OFN_OVERWRITEPROMPT | OFN_PATHMUSTEXIST;
			ofn.maxFile = MaxPath;
			ofn.file = Marshal.AllocHGlobal(MaxPath * 2);
			try
			{
				char[] name = ((FileName ?? string.Empty) + "\0").ToCharArray();
				Marshal.Copy(name, 0, ofn.file, Math.Min(name.Length, MaxPath));
				if (!GetSaveFileName(ofn))
				{
					return DialogResult.Cancel;
				}
				FileName = Marshal.PtrToStringUni(ofn.file);
				return DialogResult.OK;
			}
			finally
			{
				Marshal.FreeHGlobal(ofn.file);
			}
		}
	}
}
