/*
 * Layers a CBFS mount over a destination's own mount, unmount and cleanup delegates. DoMount runs
 * the base mount, then the CBFS mount, keeps the handler on dest.CbfsHandler, and undoes the base
 * mount if the CBFS step fails. Unmounting takes the handler off the destination and unmounts it
 * before the base unmount, and a CBFS failure is flagged on the result rather than stopping the
 * base step. CleanupDestination unmounts and then runs the base cleanup in every case.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BackupEncryption.CBFS;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.Logging;
using System;

namespace WelmeVio.Lazarus.LazarusEngine.BackupDestinations
{
	static class CLazarusActionsHelper
	{
		/// <summary>
		/// Returns a no-op delegate when cleanup is unsupported, so the null check in
		/// CleanupDestination passes for such destinations.
		/// </summary>
		public static System.Action GetBaseCleanupOrEmpty(bool supportsCleanup,System.Action baseCleanupFunction)
		{
			if(supportsCleanup == false)
			{
				//Return dumb method, nothing to cleanup in this object (compensation for base using null when not supporting cleanup)
				return delegate () { /* Empty cleanup function Lazarus destinations. (base does not support cleanup anyway.)*/ };
			}
			return baseCleanupFunction;
		}

		/// <summary>
		/// Generic function to handle destination cleanup calls
		/// Also unmounts drive
		/// </summary>
		public static void CleanupDestination(
			System.Action baseCleanupFunction,
			Func<UnmountOptions, UnmountResult> baseUnmountFunction,
			ICanAccessBackupEncryptionWithPath dest) 
		{
			//Check pre-conditions
			if (baseCleanupFunction == null)
				throw new InvalidOperationException(string.Format("{0} is not configured", nameof(baseCleanupFunction)));

			//Cleanup
			try
			{
				// Deauthentication is always requested here; if this throws, the finally block
				// still runs the base cleanup before the exception leaves.
				DoUnmount(true, baseUnmountFunction, dest);
			}
			finally
			{
				baseCleanupFunction();
			}
		}

		public static MountResult DoMount(
			MountOptions options,
			Func<MountOptions, MountResult> baseMountFunction,
			Func<UnmountOptions, UnmountResult> baseUnmountFunction,
			ICanAccessBackupEncryptionWithPath dest)
		{
			//Validate pre-conditions
			if ((dest == null) || (baseMountFunction == null) || (baseUnmountFunction == null))
				throw new InvalidOperationException(string.Format("{0}, {1} or {2} is not configured", nameof(dest), nameof(baseMountFunction), nameof(baseUnmountFunction)));

			MountResult result = baseMountFunction(options);
			// A failed base mount is returned at once, before any CBFS work is attempted.
			if (result.Success == false) return result;

			ICBFSConnectHandler cbfsConnecthandler;
			// The handler put out here is stored only when the combined result succeeds, which is
			// where DoUnmount later finds it.
			result = LazarusDestinationHelper.DoMount(result, dest, options, out cbfsConnecthandler);
			if (result.Success)
			{
				if (cbfsConnecthandler != null)	//no error
				{
					dest.CbfsHandler = cbfsConnecthandler;
				}
			}
			else //Some error, unmount it
			{
				// Undoes the base mount, passing on the failed result's deauthentication flag; an
				// exception from this replaces the returned failure.
				DoUnmount(result.RequiresDeauthentication, baseUnmountFunction, dest);
			}
			return result;
		}

		public static void DoUnmount(
			bool requiresDeauthentication,
			Func<UnmountOptions, UnmountResult> baseFunction,
			ICanAccessBackupEncryptionWithPath dest)
		{
			// A failed result is only logged; exceptions are logged and rethrown unchanged.
			try	//Error handling mechanism for BA methods
			{
				UnmountResult result = DoUnmount(
					new UnmountOptions
					{
						RequiresDeauthentication = requiresDeauthentication
					},
					baseFunction,
					dest);

				if (!result.Success)
				{
					EventLog.LogError(ErrorLevel.High, $"{nameof(CLazarusActionsHelper)}.{nameof(DoUnmount)}",
						string.Empty, $"Call to {nameof(DoUnmount)} failed");
				}
			}
			catch (Exception e)
			{
				EventLog.LogError(ErrorLevel.High, $"{nameof(CLazarusActionsHelper)}.{nameof(DoUnmount)}",
					string.Empty, $"Exception when calling {nameof(DoUnmount)}", e);
				throw;
			}
		}

		public static UnmountResult DoUnmount(
			UnmountOptions options,
			Func<UnmountOptions, UnmountResult> baseFunction,
			ICanAccessBackupEncryptionWithPath dest)
		{
			//Validate mandatory parameters
			if ((dest == null) || (baseFunction == null))
				throw new InvalidOperationException(string.Format("{0} or {1} is not configured", nameof(dest), nameof(baseFunction)));

			// The handler is cleared before unmounting, so the destination drops it even if the
			// CBFS unmount fails or throws.
			ICBFSConnectHandler cbfsConnecthandler = dest.CbfsHandler;
			dest.CbfsHandler = null;
			bool unmountSuccess = LazarusDestinationHelper.DoUnmount(cbfsConnecthandler);

			// Runs whatever the CBFS outcome was; that failure only sets CbfsUnmountError on the
			// result.
			UnmountResult result = baseFunction(options);

			if (!unmountSuccess)
			{
				result.CbfsUnmountError = true;
			}
			return result;
		}
	}
}
