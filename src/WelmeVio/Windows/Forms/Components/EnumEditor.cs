using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// A drop-down list of the values of an enum, each shown by its Description attribute (its
	/// name where it has none). ValidSelections narrows the list to the values allowed; null
	/// allows them all. Value is the chosen value as a number.
	/// </summary>
	public class EnumEditor : UserControl
	{
		private readonly ComboBox comboBox;
		private Type enumType;
		private Enum[] validSelections;
		private long value;
		private bool filling;

		/// <summary>
		/// Raised when the user picks another value.
		/// </summary>
		public event EventHandler SelectionChanged;

		public EnumEditor()
		{
			this.comboBox = new ComboBox();
			this.comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBox.Dock = DockStyle.Fill;
			this.comboBox.SelectedIndexChanged += new EventHandler(this.comboBox_SelectedIndexChanged);
			this.Controls.Add(this.comboBox);
			this.Height = this.comboBox.Height;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Type EnumType
		{
			get { return enumType; }
			set
			{
				enumType = value;
				Fill();
			}
		}

		/// <summary>
		/// The enum's full name; the type is looked up in the loaded assemblies.
		/// </summary>
		[DefaultValue(null)]
		public string EnumTypeName
		{
			get { return enumType == null ? null : enumType.FullName; }
			set { EnumType = FindType(value); }
		}

		[Browsable(false)]
		public Enum[] ValidSelections
		{
			get { return validSelections; }
			set
			{
				validSelections = value;
				Fill();
			}
		}

		public long Value
		{
			get { return value; }
			set
			{
				this.value = value;
				SelectValue();
			}
		}

		private static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			Type type = Type.GetType(name);
			if (type != null)
				return type;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = assembly.GetType(name);
				if (type != null)
					return type;
			}
			return null;
		}

		private class Item
		{
			public long Number;
			public string Text;

			public override string ToString()
			{
				return Text;
			}
		}

		private void Fill()
		{
			filling = true;
			try
			{
				comboBox.Items.Clear();
				if (enumType == null || !enumType.IsEnum)
					return;
				List<long> allowed = null;
				if (validSelections != null)
				{
					allowed = new List<long>();
					foreach (Enum selection in validSelections)
						allowed.Add(Convert.ToInt64(selection));
				}
				foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					long number = Convert.ToInt64(field.GetValue(null));
					if (allowed != null && !allowed.Contains(number))
						continue;
					DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
					comboBox.Items.Add(new Item { Number = number, Text = description != null ? description.Description : field.Name });
				}
			}
			finally
			{
				filling = false;
			}
			SelectValue();
		}

		private void SelectValue()
		{
			filling = true;
			try
			{
				comboBox.SelectedIndex = -1;
				for (int i = 0; i < comboBox.Items.Count; i++)
				{
					if (((Item)comboBox.Items[i]).Number == value)
					{
						comboBox.SelectedIndex = i;
						break;
					}
				}
			}
			finally
			{
				filling = false;
			}
		}

		private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (filling || comboBox.SelectedItem == null)
				return;
			value = ((Item)comboBox.SelectedItem).Number;
			if (SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}
	}
}
