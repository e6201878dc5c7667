using System;
using System.Collections;
using System.Collections.Generic;

using WelmeVio.IO;

using WelmeVio.BA.GlobalSelections;

namespace CopyAssist
{
	/// <summary>
	/// Class that provides a list of network drives used by CopyAssist.
	/// </summary>
	public class NetworkDrivesProvider : IDriveInfoProvider
	{
		/// <summary>
		/// Null until AddNetworkPath or UpdateMappedNetworkPaths runs; GetNetworkDriveInfos needs
		/// one of them first, as the List constructor throws on a null array.
		/// </summary>
		private NetworkPath[] GlobalNetworkPathList;

		public NetworkDrivesProvider()
		{
		}

		#region Network Paths

		/// <summary>
		/// Entries matching an existing UNC path, case-insensitively, are dropped; entries with an
		/// existing Key replace it in place, even with a different UNC path. New entries are not
		/// checked against each other.
		/// </summary>
		public void AddNetworkPath(params NetworkPath[] networkPaths)
		{
			// Checks for a null array
			if (this.GlobalNetworkPathList == null)
				this.GlobalNetworkPathList = new NetworkPath[0];

			List<NetworkPath> newList = new List<NetworkPath>();

			// Checks for duplicates
			for (int i = 0; i < networkPaths.Length; i++)
			{
				bool duplicateEntry = false;
				for (int j = 0; j < this.GlobalNetworkPathList.Length; j++)
				{
					if (this.GlobalNetworkPathList[j].UNCPath.ToUpper().Equals(networkPaths[i].UNCPath.ToUpper()))
					{
						duplicateEntry = true;
					}

					if (this.GlobalNetworkPathList[j].Key == networkPaths[i].Key)
					{
						this.GlobalNetworkPathList[j] = networkPaths[i];
						duplicateEntry = true;
					}
				}

				if (!duplicateEntry)
				{
					newList.Add(networkPaths[i]);
				}
			}

			// New entries go before the existing ones.
			newList.AddRange(this.GlobalNetworkPathList);

			this.GlobalNetworkPathList = newList.ToArray();
		}

		private void RemoveNullsFromGlobalNetworkPathList()
		{
			ArrayList nonNullPaths = new ArrayList();
			if (this.GlobalNetworkPathList == null)
				return;


			foreach (NetworkPath networkPath in this.GlobalNetworkPathList)
			{
				if (null != networkPath)
					nonNullPaths.Add(networkPath);
			}
			this.GlobalNetworkPathList = (NetworkPath[]) (nonNullPaths.ToArray(typeof(NetworkPath)));
		}

		/// <summary>
		/// Each remote drive either updates the entry with the same UNC path or is added as a new
		/// one.
		/// </summary>
		public void UpdateMappedNetworkPaths()
		{
			// Checks for a null array
			if (this.GlobalNetworkPathList == null)
				this.GlobalNetworkPathList = new NetworkPath[0];

			// Checks if any drives have changed
			string[] drives = Environment.GetLogicalDrives();
			foreach (string drive in drives)
			{
				if (Drive.GetDriveType(drive) == DriveType.Network)
				{
					// Checks if this is already in the cached list
					bool alreadyInList = false;

					string uncPath = Drive.GetDriveRemoteName(drive[0]);

					// Nulls are removed before every scan, since the loop reads UNCPath on each
					// entry.
					this.RemoveNullsFromGlobalNetworkPathList();
					foreach (NetworkPath networkPath in this.GlobalNetworkPathList)
					{
						if (networkPath.UNCPath.ToUpper().Equals(uncPath.ToUpper()))
						{
							// Assume that the label just needs to be changed, because the drive letter can't be changed now
							networkPath.DriveLetter = drive;
							networkPath.DriveLabel = Drive.GetDriveLabel(drive[0]);
							alreadyInList = true;
							break;
						}
					}

					if (!alreadyInList)
					{
						// GetLogicalDrives returns strings like "Z:\", and Substring(0, 2) gives
						// "Z:".
						if (drive.Length >= 2)
						{
							this.AddNetworkPath(
								new NetworkPath(uncPath, drive.Substring(0, 2), new WelmeVio.UserId.LogonUPD(true)));
						}
						else
						{
							// If no drive letter, cannnot be notified of changes
							this.AddNetworkPath(
								new NetworkPath(uncPath, new WelmeVio.UserId.LogonUPD(true)));
						}
					}
				}
			}

			this.RemoveNullsFromGlobalNetworkPathList();
		}
		#endregion

		#region IDriveInfoProvider Members

		/// <summary>
		/// Only network drives are provided; the local and all-drive lists are always empty.
		/// </summary>
		public List<IDriveInfo> GetLocalDriveInfos()
		{
			return new List<IDriveInfo>();
		}

		public List<IDriveInfo> GetAllDriveInfos()
		{
			return new List<IDriveInfo>();
		}

		public List<IDriveInfo> GetNetworkDriveInfos()
		{
			// A new list each call, so callers changing it leave the stored array untouched.
			return new List<IDriveInfo>(this.GlobalNetworkPathList);
		}

		#endregion
	}
}
