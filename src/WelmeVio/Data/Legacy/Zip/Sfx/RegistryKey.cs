/*
 * One registry value to write: a key name, an optional value name and a value whose type decides
 * the registry type. The constructor and setters require a non-empty key name and a non-null value
 * and normalise the value, and the setters raise Changed only after storing.
 */
using System;
using WelmeVio.Data.Legacy.Utils;
using WelmeVio.Data.Zip.Sfx;

namespace WelmeVio.Data.Legacy.Zip.Sfx
{
	public class RegistryKey : INotifyChanges
	{
		private object m_value;
		private string m_keyName = string.Empty;
		private string m_valueName = string.Empty;

		public RegistryKey (string keyName, string valueName, object value)
		{
			if (keyName == null)
				throw new ArgumentNullException ("keyName", "You must provide the name of the registry key to create.");
			if (keyName.Length == 0)
				throw new ArgumentException ("You must provide the name of the registry key to create.", "keyName");
			if (value == null)
				throw new ArgumentNullException ("value", "You must provide a non-null value, as its type dictates the key type.");

			m_keyName = keyName;
			// A null value name leaves the empty-string default here, while the ValueName setter
			// stores null as given.
			if (valueName != null)
				m_valueName = valueName;

			// Only string, int and byte[] are kept as they are; anything else is stored as its
			// ToString text, so for example 5L becomes the string "5".
			if (value is string || value is int || value is byte[])
				m_value = value;
			else
				m_value = value.ToString();
		}

		public string KeyName
		{
			get { return m_keyName; }
			set
			{
				if (value == null)
					throw new ArgumentNullException ("KeyName", "You must provide the name of the registry key to create.");
				if (value.Length == 0)
					throw new ArgumentException ("You must provide the name of the registry key to create.", "KeyName");

				m_keyName = value;
				OnChanged();
			}
		}

		public string ValueName
		{
			get { return m_valueName; }
			set { m_valueName = value; OnChanged(); }
		}

		public object Value
		{
			get { return m_value; }
			set
			{
				// Same null check and normalisation as the constructor; Changed fires only after
				// the value passes them.
				if (value == null)
					throw new ArgumentNullException ("Value", "You must provide a non-null value, as its type dictates the key type.");

				if (value is string || value is int || value is byte[])
					m_value = value;
				else
					m_value = value.ToString();

				OnChanged();
			}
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
