using System;
using System.Resources;

namespace WelmeVio.Data.Zip.Sfx
{
	/// <summary>
	/// Represents an association between a file extension and an application/command.
	/// </summary>
	public class ExtensionAssociation : INotifyChanges
	{
		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		public ExtensionAssociation( string extension, string application, string description )
		{
			// Values are stored as given. Null is allowed, and only the defaults of the fields are
			// empty strings.
			m_extension = extension;
			m_application = application;
			m_description = description;
		}

		/// <summary>
		/// Gets or sets an extension.
		/// </summary>
		public string Extension
		{
			get
			{
				return m_extension;
			}
			set
			{
				// Every property change raises Changed, even when the value is unchanged.
				m_extension = value;
				OnChanged();
			}
		}

		/// <summary>
		/// Gets or sets an application.
		/// </summary>
		public string Application
		{
			get
			{
				return m_application;
			}
			set
			{
				m_application = value;
				OnChanged();
			}
		}

		/// <summary>
		/// Gets or sets a description for the application.
		/// </summary>
		public string Description
		{
			get
			{
				return m_description;
			}
			set
			{
				m_description = value;
				OnChanged();
			}
		}

		/// <summary>
		/// The Changed event is exposed only through INotifyChanges, so subscribers must go through
		/// that interface.
		/// </summary>
		event ChangedEventHandler INotifyChanges.Changed
		{
			add
			{
				ChangedStorage += value;
			}
			remove
			{
				ChangedStorage -= value;
			}
		}

		private void OnChanged()
		{
			// No event is raised when there are no subscribers.
			if( ChangedStorage != null )
			{
				ChangedStorage( this, new EventArgs() );
			}
		}

		// Private fields
		private ChangedEventHandler ChangedStorage;
		private string m_extension = string.Empty;
		private string m_application = string.Empty;
		private string m_description = string.Empty;
	}
}
