using System;
using System.Management;
using WelmeVio.WMI;


namespace WelmeVio.Security {

/// <summary>
/// Derived from the files in the DotNet SDK v1.1 %Program Files%\Microsoft Visual Studio .NET 2003
/// %Visual Studio .NET\FrameworkSDK\src\WCF\wmi\cs. Stupidly, this is marked as internal everywhere
/// making it impossible to work with FileSystemRights objects.</summary>
/// <seealso cref="FileSystemRights">System.Security.AccessControl.FileSystemRights</seealso>
[Flags]
public enum FileSystemRightsEx:uint {
	ReadData						=0x00000001,
	//Directories only
	ListDirectory					=0x00000001,
	WriteData						=0x00000002,
	// Directories only
	CreateFiles						=0x00000002,
	AppendData						=0x00000004,
	CreateDirectories				=0x00000004,
	ReadExtendedAttributes			=0x00000008,
	WriteExtendedAttributes			=0x00000010,
	ExecuteFile						=0x00000020,
	// Directories only
	Traverse						=0x00000020,
	DeleteSubdirectoriesAndFiles	=0x00000040,
	ReadAttributes					=0x00000080,
	WriteAttributes					=0x00000100,

	Write							=0x00000116,
	Delete							=0x00010000,
	ReadPermissions					=0x00020000,
	Read							=0x00020089,
	ReadAndExecute					=0x000200A9,
	Modify							=0x000301BF,
	ChangePermissions				=0x00040000,
	TakeOwnership					=0x00080000,
	Synchronize						=0x00100000,
	FullControl						=0x001F01FF,

	AccessSACL						=0x01000000,
	GenericAll						=0x10000000,
	GenericExecute					=0x20000000,
	GenericWrite					=0x40000000,
	GenericRead						=0x80000000
}
}
