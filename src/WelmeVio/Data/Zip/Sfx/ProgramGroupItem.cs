using System;

namespace WelmeVio.Data.Zip.Sfx
{
	/// <summary>
	/// A start-menu entry: its text and the file it opens, each setter raising Changed.
	/// </summary>
	public class ProgramGroupItem : INotifyChanges
	{
		private string m_description = string.Empty;
		private string m_fileName = string.Empty;

		public ProgramGroupItem (string description, string fileToOpen)
		{
			m_description = description;
			m_fileName = fileToOpen;
		}

		public string Description
		{
			get { return m_description; }
			set { m_description = value; OnChanged(); }
		}

		public string FileToOpen
		{
			get { return m_fileName; }
			set { m_fileName = value; OnChanged(); }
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
