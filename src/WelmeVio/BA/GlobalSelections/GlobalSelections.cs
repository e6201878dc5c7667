using System;
using System.Collections;
using System.Collections.Generic;
using WelmeVio.IO;
using WelmeVio.UserId;

namespace WelmeVio.BA.GlobalSelections
{
	/// <summary>
	/// The network paths known to every job, with their credentials. The list and the key counter
	/// are static settings, shared by every instance; as a drive info provider it hands out the
	/// network paths.
	/// </summary>
	[Serializable()]
	public class GlobalSelections : IDriveInfoProvider
	{
		[WelmeVio.Settings.StaticSetting]
		private static ArrayList networkPaths;
		[WelmeVio.Settings.StaticSetting]
		private static int nextKey;

		[WelmeVio.Settings.NonSetting]
		private static GlobalSelections instance;
		[WelmeVio.Settings.NonSetting]
		static private Random random;

		private GlobalSelections() { }

		static GlobalSelections()
		{
			random = new Random();
			WelmeVio.Settings.StaticSettings.Load(typeof(GlobalSelections));
			if (networkPaths == null || networkPaths.Count == 0)
			{
				networkPaths = new ArrayList();
				nextKey = 0;
			}
		}

		public static GlobalSelections Instance
		{
			get
			{
				if (GlobalSelections.instance == null)
				{
					GlobalSelections.instance = new GlobalSelections();
				}
				return GlobalSelections.instance;
			}
		}

		private static ArrayList NetworkPaths
		{
			get
			{
				if (GlobalSelections.networkPaths == null)
				{
					GlobalSelections.networkPaths = new ArrayList();
				}
				return GlobalSelections.networkPaths;
			}
		}

		public void SaveMe()
		{
			WelmeVio.Settings.StaticSettings.Save(typeof(GlobalSelections));
			WelmeVio.BA.Daemons.Core.FlexibleBADaemonProxy.Instance?.RefreshStaticSettings();
		}

		/// <summary>
		/// Same form as the e-mail list's keys: counter, a dot and four random digits.
		/// </summary>
		public string GetNextNetworkPathKey()
		{
			if (nextKey < 0) nextKey = 0;
			int k = nextKey; nextKey++;
			return k.ToString() + "." + ((int)(random.NextDouble() * 10000)).ToString("0000");
		}

		public NetworkPath[] GetAllNetworkPaths()
		{
			RemoveNulls();
			return (NetworkPath[])NetworkPaths.ToArray(typeof(NetworkPath));
		}

		public NetworkPath GetNetworkPathByKey(string key)
		{
			foreach (NetworkPath networkPath in NetworkPaths)
			{
				if (networkPath != null && networkPath.Key == key) { return networkPath; }
			}
			return null;
		}

		/// <summary>
		/// The key of the network path whose share or drive letter is the given path (case and
		/// trailing backslashes ignored); null when there is none.
		/// </summary>
		public string GetNetworkKeyByPath(string path)
		{
			string wanted = path.TrimEnd('\\');
			foreach (NetworkPath networkPath in NetworkPaths)
			{
				if (networkPath == null) continue;
				if (string.Equals(networkPath.UNCPath, wanted, StringComparison.InvariantCultureIgnoreCase)
					|| (!string.IsNullOrEmpty(networkPath.DriveLetter)
						&& string.Equals(networkPath.DriveLetter.TrimEnd('\\'), wanted, StringComparison.InvariantCultureIgnoreCase)))
				{
					return networkPath.Key;
				}
			}
			return null;
		}

		/// <summary>
		/// Entries matching an existing UNC path, case-insensitively, are dropped; entries with an
		/// existing Key replace it in place. New entries go before the existing ones.
		/// </summary>
		public void AddNetworkPath(params NetworkPath[] newPaths)
		{
			RemoveNulls();
			List<NetworkPath> newList = new List<NetworkPath>();
			foreach (NetworkPath newPath in newPaths)
			{
				bool duplicateEntry = false;
				for (int j = 0; j < NetworkPaths.Count; j++)
				{
					NetworkPath existing = (NetworkPath)NetworkPaths[j];
					if (existing.UNCPath.ToUpper().Equals(newPath.UNCPath.ToUpper()))
					{
						duplicateEntry = true;
					}
					if (existing.Key == newPath.Key)
					{
						NetworkPaths[j] = newPath;
						duplicateEntry = true;
					}
				}
				if (!duplicateEntry)
				{
					newList.Add(newPath);
				}
			}
			NetworkPaths.InsertRange(0, newList);
		}

		private void RemoveNulls()
		{
			while (NetworkPaths.Contains(null))
			{
				NetworkPaths.Remove(null);
			}
		}

		/// <summary>
		/// Each mapped network drive either updates the entry with the same UNC path or is added
		/// as a new one.
		/// </summary>
		public void UpdateMappedNetworkPaths()
		{
			foreach (string drive in Environment.GetLogicalDrives())
			{
				if (Drive.GetDriveType(drive) != DriveType.Network)
					continue;

				string uncPath = Drive.GetDriveRemoteName(drive[0]);
				bool alreadyInList = false;
				RemoveNulls();
				foreach (NetworkPath networkPath in NetworkPaths)
				{
					if (networkPath.UNCPath.ToUpper().Equals(uncPath.ToUpper()))
					{
						networkPath.DriveLetter = drive;
						networkPath.DriveLabel = Drive.GetDriveLabel(drive[0]);
						alreadyInList = true;
						break;
					}
				}
				if (!alreadyInList)
				{
					if (drive.Length >= 2)
						AddNetworkPath(new NetworkPath(uncPath, drive.Substring(0, 2), new LogonUPD(true)));
					else
						AddNetworkPath(new NetworkPath(uncPath, new LogonUPD(true)));
				}
			}
			RemoveNulls();
		}

		#region IDriveInfoProvider Members

		/// <summary>
		/// Only network drives are provided; there are no local ones.
		/// </summary>
		public List<IDriveInfo> GetLocalDriveInfos()
		{
			return new List<IDriveInfo>();
		}

		public List<IDriveInfo> GetNetworkDriveInfos()
		{
			return new List<IDriveInfo>(GetAllNetworkPaths());
		}

		public List<IDriveInfo> GetAllDriveInfos()
		{
			return GetNetworkDriveInfos();
		}

		#endregion
	}
}
