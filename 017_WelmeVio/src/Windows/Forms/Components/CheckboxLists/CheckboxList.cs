using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Scheduling.Controls
{
	/// <summary>
	/// A fixed set of check boxes, such as the days of the week, laid out in a grid. Value holds
	/// one flag per item, in the items' own order; AllowCheckItems greys out the items the user
	/// may not tick. CheckChanged is raised when the user ticks or clears an item.
	/// </summary>
	public abstract class CheckboxList : UserControl
	{
		private readonly CheckBox[] checkBoxes;
		private bool longItemsName = true;
		private int rows;
		private int rowHeight = 20;
		private int columnWidth = 120;
		private bool settingValue;

		public event EventHandler CheckChanged;

		protected CheckboxList(int count)
		{
			checkBoxes = new CheckBox[count];
			rows = count;
			SuspendLayout();
			for (int i = 0; i < count; i++)
			{
				CheckBox checkBox = new CheckBox();
				checkBox.AutoSize = false;
				checkBox.TabIndex = i;
				checkBox.CheckedChanged += new EventHandler(this.checkBox_CheckedChanged);
				checkBoxes[i] = checkBox;
				Controls.Add(checkBox);
			}
			ResumeLayout(false);
		}

		/// <summary>
		/// The text of item index, long or short.
		/// </summary>
		protected abstract string GetItemName(int index, bool longName);

		/// <summary>
		/// The item shown at position in the grid; by default the items' own order.
		/// </summary>
		protected virtual int ItemAtPosition(int position)
		{
			return position;
		}

		/// <summary>
		/// One flag per item: ticked or not.
		/// </summary>
		public bool[] Value
		{
			get
			{
				bool[] value = new bool[checkBoxes.Length];
				for (int i = 0; i < checkBoxes.Length; i++)
					value[i] = checkBoxes[i].Checked;
				return value;
			}
			set
			{
				settingValue = true;
				try
				{
					for (int i = 0; i < checkBoxes.Length; i++)
						checkBoxes[i].Checked = value != null && i < value.Length && value[i];
				}
				finally
				{
					settingValue = false;
				}
			}
		}

		/// <summary>
		/// One flag per item: whether the user may tick it.
		/// </summary>
		public bool[] AllowCheckItems
		{
			get
			{
				bool[] allowed = new bool[checkBoxes.Length];
				for (int i = 0; i < checkBoxes.Length; i++)
					allowed[i] = checkBoxes[i].Enabled;
				return allowed;
			}
			set
			{
				for (int i = 0; i < checkBoxes.Length; i++)
					checkBoxes[i].Enabled = value == null || i >= value.Length || value[i];
			}
		}

		/// <summary>
		/// Full names ("Monday") when on, short ones ("Mon") when off.
		/// </summary>
		[DefaultValue(true)]
		public bool LongItemsName
		{
			get { return longItemsName; }
			set
			{
				longItemsName = value;
				PerformLayout();
			}
		}

		[DefaultValue(20)]
		public int RowHeight
		{
			get { return rowHeight; }
			set
			{
				rowHeight = value;
				PerformLayout();
			}
		}

		[DefaultValue(120)]
		public int ColumnWidth
		{
			get { return columnWidth; }
			set
			{
				columnWidth = value;
				PerformLayout();
			}
		}

		/// <summary>
		/// Lays the items out in the given number of rows, with as many columns as that takes.
		/// </summary>
		public void SetRowsCalculateColumns(int rows)
		{
			this.rows = Math.Max(1, Math.Min(rows, checkBoxes.Length));
			PerformLayout();
		}

		private int Columns
		{
			get { return (checkBoxes.Length + rows - 1) / rows; }
		}

		private int ItemWidth
		{
			get
			{
				if (longItemsName)
					return columnWidth;
				int width = 0;
				for (int i = 0; i < checkBoxes.Length; i++)
					width = Math.Max(width, checkBoxes[i].GetPreferredSize(Size.Empty).Width);
				return width;
			}
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			int itemWidth;
			for (int i = 0; i < checkBoxes.Length; i++)
				checkBoxes[i].Text = GetItemName(i, longItemsName);
			itemWidth = ItemWidth;
			for (int position = 0; position < checkBoxes.Length; position++)
			{
				CheckBox checkBox = checkBoxes[ItemAtPosition(position)];
				checkBox.TabIndex = position;
				checkBox.SetBounds(Padding.Left + (position / rows) * itemWidth, Padding.Top + (position % rows) * rowHeight, itemWidth, rowHeight);
			}
			base.OnLayout(e);
		}

		public override Size GetPreferredSize(Size proposedSize)
		{
			return new Size(Columns * ItemWidth + Padding.Horizontal, rows * rowHeight + Padding.Vertical);
		}

		private void checkBox_CheckedChanged(object sender, EventArgs e)
		{
			if (!settingValue && CheckChanged != null)
				CheckChanged(this, EventArgs.Empty);
		}
	}
}
