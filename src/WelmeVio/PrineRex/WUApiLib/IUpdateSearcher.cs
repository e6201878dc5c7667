/*
 * COM interop view of the Windows Update searcher, limited to reading installation history.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WUApiLib
{
	[Guid("8F45ABF1-F9AE-4B95-A933-F0F66E5056EA")]
	[ComImport]
	[TypeIdentifier]
	public interface IUpdateSearcher
	{
		/// <summary>
		/// This returns up to Count history entries starting at the zero-based startIndex;
		/// GetTotalHistoryCount gives the upper bound.
		/// </summary>
		[DispId(1610743819)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IUpdateHistoryEntryCollection QueryHistory([In] int startIndex, [In] int Count);

		[DispId(1610743822)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int GetTotalHistoryCount();
	}
}
