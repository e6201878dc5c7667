namespace WelmeVio.Windows.Forms.Validation.Converters
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;

	/// <summary>
	/// The set of conversions a field applies to its text before checking it, switched on by
	/// the ConvertToXxx properties and run in the order switched on.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Converters
	{
		private bool convertToDriveLetter;
		private bool convertToEndWithSlash;
		private bool convertFromMappedToUNC;
		private readonly List<IConverter> converters = new List<IConverter>();

		/// <summary>
		/// Turns "e", "e:" or "e:\" into "E:".
		/// </summary>
		[DefaultValue(false)]
		public bool ConvertToDriveLetter
		{
			get { return convertToDriveLetter; }
			set
			{
				convertToDriveLetter = value;
				Switch(value, typeof(DriveLetterConverter), new DriveLetterConverter());
			}
		}

		/// <summary>
		/// Puts a backslash at the end of a path that has none.
		/// </summary>
		[DefaultValue(false)]
		public bool ConvertToEndWithSlash
		{
			get { return convertToEndWithSlash; }
			set
			{
				convertToEndWithSlash = value;
				Switch(value, typeof(EndWithSlashConverter), new EndWithSlashConverter());
			}
		}

		/// <summary>
		/// Turns a path on a mapped network drive into the UNC path it stands for, since the
		/// service does not see the user's mapped drives.
		/// </summary>
		[DefaultValue(false)]
		public bool ConvertFromMappedToUNC
		{
			get { return convertFromMappedToUNC; }
			set
			{
				convertFromMappedToUNC = value;
				Switch(value, typeof(MappedToUNCConverter), new MappedToUNCConverter());
			}
		}

		/// <summary>
		/// Adds a conversion of the caller's own after those already switched on.
		/// </summary>
		public void AddConverter(IConverter converter)
		{
			converters.Add(converter);
		}

		private void Switch(bool on, Type type, IConverter converter)
		{
			converters.RemoveAll(delegate(IConverter c) { return c.GetType() == type; });
			if (on)
				converters.Add(converter);
		}

		/// <summary>
		/// Runs every conversion on the text in turn.
		/// </summary>
		public string Convert(string textToConvert)
		{
			string text = textToConvert;
			foreach (IConverter converter in converters)
				text = converter.Convert(text);
			return text;
		}
	}
}
