using System;

namespace WelmeVio.Licensing
{
	/// <summary>
	/// One entry of a keyed table kept as a setting (a table itself is not saved).
	/// </summary>
	[Serializable]
	public class KeyAndValue
	{
		public string Key;
		public object Value;

		public KeyAndValue()
		{
		}

		public KeyAndValue(string key, object value)
		{
			Key = key;
			Value = value;
		}
	}
}
