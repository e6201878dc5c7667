/*
 * Bit flags selecting destination check behaviour; values combine with bitwise OR.
 */
using System;

namespace WelmeVio.BA.BackupDestinations
{
	[Flags]
	public enum DestinationCheckMode
	{
		Backup = 1,
		Prepare = 2,
		Analyse = 4,
		/// <summary>
		/// Combination of Prepare (2) and Analyse (4).
		/// </summary>
		PrepareAndAnalyse = 6,
		SkipNTFSCheck = 8,
		MakeBootable = 16,
		WrappedDestination = 32,
		DisconnectAfterCheck = 64,
		Medium = 128,
		PrepareAndUse = 256,
		FullCheckOnMirror = 512,
		DestinationAccessOnly = 1024,
		FileCatalogueChecks = 2048
	}
}
