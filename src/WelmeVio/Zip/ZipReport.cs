/*
 * Builds a per-root report of a zip run. Each added file, skipped file or directory path is
 * grouped under a key taken from its UNC share or drive, and counts and times are kept in one
 * Selection per key. Error and Cancelled mark the selection of the most recently added path, so
 * they need an earlier Add call; with no path yet, key derivation throws on the null path. All
 * public members take one lock, and the selections come back in first-seen order.
 */
using System;
using System.Text;
using System.Collections.Generic;
using WelmeVio.Globalization;

namespace WelmeVio.Zip
{
	[Serializable]
	public class ZipReport
	{
		/// <summary>
		/// Guards selectionDict, selectionList and lastPath; GetSelection relies on its callers
		/// holding this lock.
		/// </summary>
		object lockObject= new object();

		#region LocalizedSettings

		// Loading Localized Settings
		static ZipReport()
		{
            // Runs once before the type is first used, so the format strings below are loaded
            // before any Summary is built.
            LocalizedSettings.Load(typeof(ZipReport));
		}

		/// <summary>
		/// Each format takes a single argument at {0} and ends in a newline, so Summary joins them
		/// line by line.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsStartTimeFormat= "Start time: {0}\n";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsEndTimeFormat= "End time: {0}\n";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsDurationFormat= "Duration: {0}\n";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsBytesFormat= "Bytes: {0}\n";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsFilesFormat= "Files: {0}\n";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsDirectoriesFormat= "Directories: {0}\n";

		#endregion

		/// <summary>
		/// Internal Objects
		/// </summary>
		private DateTime constructionTime;
		private DateTime lastActivityTime;

		private string lastPath;

		/// <summary>
		/// The dictionary finds a selection by key; the list holds the same objects in creation
		/// order for Selections.
		/// </summary>
		private Dictionary<string, Selection>	selectionDict;
		private List<Selection>					selectionList;		
					
		/// <summary>
		/// Constructor
		/// </summary>
		public ZipReport()
		{
			this.constructionTime= DateTimeEx.Now;
			this.lastActivityTime= this.constructionTime;

			this.selectionDict= new Dictionary<string,Selection>();
			this.selectionList= new List<Selection>();
		}

		/// <summary>
		/// Return Array of Selection Objects
		/// </summary>
		public Selection[] Selections
		{
			get
			{
				lock (lockObject)
				{
					// Returns a copy of the list, so later additions do not change an array
					// already handed out.
					return selectionList.ToArray();
				}
			}
		}

		/// <summary>
		/// This generates a selection key base on a given path.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		private string GetSelectionKey(string path)
		{
			// UNC path: the key keeps the server and share. Example: \\server\share\dir\file gives
			// \\server\share, \\server\share gives the same, and \\server alone gives \\server.
			if (path.StartsWith(@"\\"))
			{
				int begin= 2;
				int end= path.IndexOf('\\', begin);
				if (end != -1) begin= end + 1;
				end= path.IndexOf('\\', begin);
				if (end != -1) begin= end + 1;
				else begin= path.Length;

				// TrimEnd drops the backslash that begin stepped past.
				return path.Substring(0, begin).TrimEnd(new char[] { '\\' });
			}
			else
			{
				// Local path: the key is the text before the first backslash, so C:\dir\file gives
				// C:. A path without any backslash, including an empty one, falls into Unknown.
				if (path.Contains(@"\"))
					return path.Split(new char[] { '\\' }, 2)[0];
				else
					return "Unknown";
			}
		}

		/// <summary>
		/// Get Selection
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		private Selection GetSelection(string path)
		{
			string key= GetSelectionKey(path);			
			if (!selectionDict.ContainsKey(key))
			{
				Selection newSelection;
				// The first selection starts at the report's construction time; later ones start
				// at the moment their first path arrives.
				if (selectionDict.Count == 0)
					newSelection= new Selection(key, constructionTime);
				else
					newSelection= new Selection(key);

				selectionDict[key]= newSelection;
				selectionList.Add(newSelection);
			}
			return selectionDict[key];
		}


		/// <summary>
		/// File was added
		/// </summary>
		public void AddFile(string path, ulong bytes)
		{
			lock (lockObject)
			{
				GetSelection(path).AddFile(path, bytes);
				lastPath= path;
			}
		}

		/// <summary>
		/// File was Skipped
		/// </summary>
		public void AddSkippedFile(string path)
		{
			lock (lockObject)
			{
				GetSelection(path).AddSkippedFile(path);
				lastPath= path;
			}
		}

		/// <summary>
		/// Directory was Added
		/// </summary>
		public void AddDirectory(string path)
		{
			lock (lockObject)
			{
				GetSelection(path).AddDirectory(path);
				lastPath= path;
			}
		}


		/// <summary>
		/// An Error was reported
		/// </summary>
		public void Error()
		{
			lock (lockObject)
				GetSelection(lastPath).Error();
		}

		/// <summary>
		/// This zip report has been Cancelled
		/// </summary>
		public void Cancelled()
		{
			lock (lockObject)
				GetSelection(lastPath).Cancelled();
		}



		#region Selection
		/// <summary>
		/// Describes a selections
		/// </summary>
		public class Selection
		{
			/// <summary>
			/// Internal Objects
			/// </summary>
			private DateTime constructionTime;
			private DateTime lastActivityTime;
			private ulong files;
			private ulong directories;
			private ulong bytes;
			private List<string> skippedFileList;
			private SelectionStatus status;
			private string key;

			/// <summary>
			/// Selection Cnstructor
			/// </summary>
			/// <param name="key"></param>
			public Selection(string key)
				: this(key, DateTimeEx.Now)
			{
			}

			/// <summary>
			/// The given time becomes StartDateTime; FinishDateTime starts at now and moves with
			/// every later update.
			/// </summary>
			public Selection(string key, DateTime constructionTime)
			{
				this.key= key;
				skippedFileList= new List<string>();
				status= SelectionStatus.Normal;

				this.constructionTime= constructionTime;
				this.lastActivityTime= DateTimeEx.Now;
			}

			/// <summary>
			/// Add File
			/// </summary>
			/// <param name="path"></param>
			/// <param name="bytes"></param>
			public void AddFile(string path, ulong bytes)
			{				
				// Each update moves the finish time forward, so TimeTaken runs from the start to
				// the latest activity.
				lastActivityTime= DateTimeEx.Now;				
				this.bytes+= bytes;
				this.files++;
			}

			/// <summary>
			/// Add SKipped File
			/// </summary>
			/// <param name="path"></param>
			public void AddSkippedFile(string path)
			{
				lastActivityTime= DateTimeEx.Now;	
				// Duplicate paths are kept, so each skip of the same path counts again in
				// SkippedFiles.
				this.skippedFileList.Add(path);
			}

			/// <summary>
			/// Add Error
			/// </summary>
			public void Error()
			{	
				lastActivityTime= DateTimeEx.Now;	
				// Error and Cancelled both overwrite the status, so whichever is called later
				// wins.
				this.status= SelectionStatus.Error;
			}

			/// <summary>
			/// Cancelled
			/// </summary>
			public void Cancelled()
			{
				lastActivityTime= DateTimeEx.Now;	
				this.status= SelectionStatus.Cancelled;
			}
			/// <summary>
			/// Add Directory
			/// </summary>
			/// <param name="path"></param>
			public void AddDirectory(string path)
			{
				lastActivityTime= DateTimeEx.Now;
				this.directories++;
			}

			/// <summary>
			/// Properties
			/// </summary>
			public string Key
			{
				get
				{
					return key;
				}
			}

			public DateTime StartDateTime
			{
				get
				{
					return constructionTime;
				}
			}

			public DateTime FinishDateTime
			{
				get
				{
					return lastActivityTime;
				}
			}
		
			public ulong Files
			{
				get
				{
					return files;
				}
			}
		
			public ulong Directories
			{
				get
				{
					return directories;
				}
			}
		
			public ulong SkippedFiles
			{
				get
				{
					return (ulong)skippedFileList.Count;
				}
			}

			public string[] SkippedFilesList
			{
				get
				{
					// Returns a copy of the skipped paths.
					return skippedFileList.ToArray();
				}
			}

			public ulong Bytes
			{
				get
				{
					return bytes;
				}
			}
		
			public SelectionStatus Status
			{
				get
				{
					return this.status;
				}
			}

			public TimeSpan TimeTaken
			{
				get
				{
					// For the first selection this includes any time between report construction
					// and its first path.
					return lastActivityTime - constructionTime;
				}
			}
		
			public String Summary
			{
				get
				{
					// Files, directories, bytes, start, end and duration, each formatted with its
					// localized string and default formatting.
					StringBuilder sb= new StringBuilder();
					sb.AppendFormat(lsFilesFormat, files);
					sb.AppendFormat(lsDirectoriesFormat, directories);
					sb.AppendFormat(lsBytesFormat, bytes);
					sb.AppendFormat(lsStartTimeFormat, constructionTime);
					sb.AppendFormat(lsEndTimeFormat, lastActivityTime);
					sb.AppendFormat(lsDurationFormat, TimeTaken);
					return sb.ToString();
				}
			}

		}		
		public enum SelectionStatus
		{
			Normal,
			Cancelled,
			Error
		}
		#endregion
	}
}
