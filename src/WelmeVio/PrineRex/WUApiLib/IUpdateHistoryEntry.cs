/*
 * COM interop view of one Windows Update history entry, exposing only its operation, date and
 * title. Each getter is dispatched through its DispId and the interface GUID, so those values must
 * stay as declared.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WUApiLib
{
	[TypeIdentifier]
	[Guid("BE56A644-AF0E-4E0E-A311-C1D8E695CBFF")]
	[ComImport]
	public interface IUpdateHistoryEntry
	{
		[DispId(1610743809)]
		UpdateOperation Operation
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(1610743809)]
			get;
		}

		[DispId(1610743812)]
		DateTime Date
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(1610743812)]
			get;
		}

		[DispId(1610743814)]
		string Title
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(1610743814)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
}
