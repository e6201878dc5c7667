using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// A label showing a list of strings joined by Delimiter.
	/// </summary>
	public class StringListLabel : Label
	{
		private string delimiter = ", ";

		public StringListLabel()
		{
		}

		public StringListLabel(IContainer container)
			: this()
		{
			if (container != null)
				container.Add(this);
		}

		[DefaultValue(", ")]
		public string Delimiter
		{
			get { return delimiter; }
			set { delimiter = value; }
		}

		public void SetText(IEnumerable<string> items)
		{
			Text = string.Join(delimiter, items);
		}
	}
}
