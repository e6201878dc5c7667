using System;

namespace WelmeVio.Traverser {
	/// <summary>
	/// File attributes, in addition to those in System.IO.FileAttributes.
	/// </summary>
	[Flags()] 
	public enum FileAttributesEx: uint {
		None        = 0x00000000u,
		UserContent = 0x00000001u,
		IsDirectory = 0x00000002u,
		CanRead     = 0x00000004u,
		NTFS2KOnly  = 0x00000008u,
	}
}
