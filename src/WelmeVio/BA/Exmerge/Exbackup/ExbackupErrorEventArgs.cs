using System;
using System.Collections.Generic;

namespace WelmeVio.BA.Exmerge.Exbackup {
	/// <summary>
	/// An error message the parser matched in Exbackup's output: its tag, its text and the values
	/// the message pattern picked out of it.
	/// </summary>
	[Serializable]
	public class ErrorEventArgs : EventArgs {
		public readonly string Tag;
		public readonly string ErrorMessage;
		public readonly Dictionary<string, string> MessageValues;

		public ErrorEventArgs(string tag,string errorMessage,Dictionary<string, string> messageValues) {
			this.Tag=tag;
			this.ErrorMessage=errorMessage;
			this.MessageValues=messageValues;
		}
	}

	/// <summary>
	/// An error in Exbackup's configuration (the header of its output).
	/// </summary>
	[Serializable]
	public class ConfigurationErrorEventArgs : ErrorEventArgs {
		public ConfigurationErrorEventArgs(string tag,string errorMessage,Dictionary<string, string> messageValues)
			: base(tag,errorMessage,messageValues) {
		}
	}

	/// <summary>
	/// An error while Exbackup processed a mailbox folder.
	/// </summary>
	[Serializable]
	public class FolderErrorEventArgs : ErrorEventArgs {
		public readonly string FolderName;

		public FolderErrorEventArgs(string folderName,string tag,string errorMessage,Dictionary<string, string> messageValues)
			: base(tag,errorMessage,messageValues) {
			this.FolderName=folderName;
		}
	}
}
