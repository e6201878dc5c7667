/*
 * Stores a picker path either as a plain local or UNC string or, when a network key is given, as
 * the part below that stored network path. The key constructor cuts the network path's UNC prefix
 * off, and Fullpath adds the prefix current at read time, so Shortpath and the Is… checks follow
 * later changes to that network path.
 */
using WelmeVio.BA.GlobalSelections;
using WelmeVio.Globalization;
using System;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView {
	[Serializable()]
	public class PathInfo {
		
		[LocalizedSetting]
		public static string DELETED_PATH = "DELETED";
		
		private string localPath;
		private bool isMountPoint;
		
		static PathInfo() {
			LocalizedSettings.Load(typeof(PathInfo));
		}
		
		public PathInfo(string localPath)  {
			if( localPath != null ) {
				this.localPath = localPath;
			} else {
				this.localPath = string.Empty;
			}
		}
		
		public PathInfo(string localPath, bool isMountPoint): this(localPath) {
			this.isMountPoint = isMountPoint;
		}
		
		public PathInfo(string localPath, string networkPathKey): this(localPath)  {
			if( networkPathKey != null && networkPathKey != string.Empty ) {
				NetworkPathKey = networkPathKey;
				
				string basePath = GlobalSelections.GlobalSelections.Instance.GetNetworkPathByKey(networkPathKey).UNCPath;
				// Only a path under the base is made relative: base \\srv\share and path
				// \\srv\share\docs leave \docs, while any other path is stored whole.
				if( this.localPath.StartsWith(basePath) ) {
					this.localPath = localPath.Substring(basePath.Length);
				}
			}
		}

		public bool IsMountPoint {
			get { return isMountPoint; }
		}

		public string Fullpath  {
			get {
				if( NetworkPathKey != string.Empty ) {
					NetworkPath basePath = GlobalSelections.GlobalSelections.Instance.GetNetworkPathByKey(NetworkPathKey);
					if( basePath == null ) {
						// A key that no longer resolves yields DELETED_PATH followed by the
						// relative part instead of a full path.
						return DELETED_PATH + localPath;
					} else {
						return basePath.UNCPath + localPath;
					}
				} else {
					return localPath;
				}
			}
		}
		
		public string LocalPath {
			get { return localPath; }
			set { localPath = value; }
		}
		
		public bool IsLocal {
			get { return !IsLinkedNetworkPath && !localPath.StartsWith(@"\\"); }
		}
		
		public bool IsLinkedNetworkPath {
			get { return NetworkPathKey != string.Empty; }
		}
		
		public bool IsValidNetworkPath {
			get { return GlobalSelections.GlobalSelections.Instance.GetNetworkPathByKey(NetworkPathKey) != null; }
		}
		
		public NetworkPath NetworkPath {
			get {
				return GlobalSelections.GlobalSelections.Instance.GetNetworkPathByKey(NetworkPathKey);
			}
		}
		
		public string Shortpath  {
			get  {
					// Trailing backslashes are trimmed first: C:\Data\Photos\ gives Photos, while
					// C:\ trims to C:, finds no backslash and returns C:\ unchanged.
					string path = Fullpath.TrimEnd('\\');
					int backSlashIndex = path.LastIndexOf('\\');
					
					if (backSlashIndex > 0) {
						return path.Substring(backSlashIndex + 1);
					} else {
						return Fullpath;
					}
			}
		}
		
		public bool IsNetwarePath() {
			NetworkPath network = GlobalSelections.GlobalSelections.Instance.GetNetworkPathByKey(NetworkPathKey);
			if (network == null) {
				return false;
			}
			
			return network.IsNetwarePath;
		}
		
		/// <summary>
		/// Empty means unlinked; IsLinkedNetworkPath and Fullpath treat any other value as a
		/// GlobalSelections key.
		/// </summary>
		public string NetworkPathKey = string.Empty;
    }
}
