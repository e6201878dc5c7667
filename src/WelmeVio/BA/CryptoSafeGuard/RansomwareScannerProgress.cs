using System;
using WelmeVio.Ransomware.Common.Events;

namespace WelmeVio.BA.CryptoSafeGuard
{
	/// <summary>
	/// One step of a CryptoSafeGuard scan: what the scanner is doing and, while scanning, the
	/// detector's progress.
	/// </summary>
	public class RansomwareScannerProgress
	{
		public RansomwareScannerAction Action { get; set; }
		public RansomwareDetectorProgressEventArgs Args { get; set; }
	}

	public static class RansomwareScannerActionExtensions
	{
		public static bool IsStartingState(this RansomwareScannerAction action)
		{
			return action == RansomwareScannerAction.Starting;
		}

		/// <summary>
		/// The scan has ended: finished, skipped or cancelled.
		/// </summary>
		public static bool IsFinalState(this RansomwareScannerAction action)
		{
			return action == RansomwareScannerAction.Finished || action == RansomwareScannerAction.Skipped || action == RansomwareScannerAction.Cancelled;
		}
	}
}
