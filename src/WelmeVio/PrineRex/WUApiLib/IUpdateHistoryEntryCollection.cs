/*
 * COM interop view of a list of Windows Update history entries, which can be enumerated or
 * indexed.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WUApiLib
{
	[Guid("A7F04F3C-A290-435B-AADF-A116C3357A5C")]
	[ComImport]
	[TypeIdentifier]
	public interface IUpdateHistoryEntryCollection : IEnumerable
	{
		/// <summary>
		/// DispId 0 marks this indexer as the collection's default member.
		/// </summary>
		[DispId(0)]
		IUpdateHistoryEntry this[[In] int index]
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
