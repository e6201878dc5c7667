using System;

namespace WelmeVio.Data.Zip.Sfx
{
	/// <summary>
	/// A source file and where it is copied to; each setter raises Changed so the holding list
	/// hears of the edit.
	/// </summary>
	public class FileCopy : INotifyChanges
	{
		private string m_sourceFileName = string.Empty;
		private string m_destFileName = string.Empty;

		/// <summary>
		/// Neither name is checked here, so null or empty names are kept as given.
		/// </summary>
		public FileCopy (string sourceFileName, string destinationFileName)
		{
			m_sourceFileName = sourceFileName;
			m_destFileName = destinationFileName;
		}

		public string SourceFileName
		{
			get { return m_sourceFileName; }
			set { m_sourceFileName = value; OnChanged(); }
		}

		public string DestinationFileName
		{
			get { return m_destFileName; }
			set { m_destFileName = value; OnChanged(); }
		}

		#region INotifyChanges members

		private ChangedEventHandler ChangedStorage;

		event ChangedEventHandler INotifyChanges.Changed
		{
			add    { this.ChangedStorage += value; }
			remove { this.ChangedStorage -= value; }
		}

		private void OnChanged()
		{
			if (ChangedStorage != null)
			{
				ChangedStorage(this, new EventArgs());
			}
		}

		#endregion
	}
}
