using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelmeVio.Scheduling.Controls
{
	/// <summary>
	/// A fixed list of check boxes (days, weeks, months) whose ticks read and write as one bool
	/// array. The items fill the rows of a column before the next column starts.
	/// </summary>
	public abstract class CheckboxList : UserControl
	{
		private readonly TableLayoutPanel table;
		private readonly CheckBox[] boxes;
		private bool longItemsName = true;
		private int rows;
		private int columnWidth;
		private int rowHeight;

		protected CheckboxList()
		{
			table = new TableLayoutPanel();
			table.Dock = DockStyle.Fill;
			table.AutoSize = true;
			boxes = new CheckBox[ItemCount];
			for ( int i = 0; i < boxes.Length; i++ )
			{
				boxes[i] = new CheckBox();
				boxes[i].AutoSize = true;
				boxes[i].CheckedChanged += new EventHandler( box_CheckedChanged );
			}
			rows = boxes.Length;
			SetItemNames();
			Layout_();
			Controls.Add( table );
		}

		/// <summary>
		/// Raised whenever one of the boxes is ticked or cleared.
		/// </summary>
		public event EventHandler CheckChanged;

		protected abstract int ItemCount { get; }

		protected abstract string GetItemName( int index, bool longName );

		/// <summary>
		/// One flag per item, true where the box is ticked; the array set must have one entry per
		/// item.
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public bool[] Value
		{
			get
			{
				bool[] value = new bool[boxes.Length];
				for ( int i = 0; i < boxes.Length; i++ )
					value[i] = boxes[i].Checked;
				return value;
			}
			set
			{
				if ( value.Length != boxes.Length )
					throw new ArgumentException( string.Format( "The array must have a length of {0}", boxes.Length ) );
				for ( int i = 0; i < boxes.Length; i++ )
					boxes[i].Checked = value[i];
			}
		}

		/// <summary>
		/// One flag per item, false where the box may not be ticked (it is shown disabled).
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public bool[] AllowCheckItems
		{
			get
			{
				bool[] value = new bool[boxes.Length];
				for ( int i = 0; i < boxes.Length; i++ )
					value[i] = boxes[i].Enabled;
				return value;
			}
			set
			{
				if ( value.Length != boxes.Length )
					throw new ArgumentException( string.Format( "The array must have a length of {0}", boxes.Length ) );
				for ( int i = 0; i < boxes.Length; i++ )
					boxes[i].Enabled = value[i];
			}
		}

		/// <summary>
		/// Full names (Monday, January) when true, short ones (Mon, Jan) when false.
		/// </summary>
		public bool LongItemsName
		{
			get { return longItemsName; }
			set
			{
				longItemsName = value;
				SetItemNames();
			}
		}

		/// <summary>
		/// Width of each column in pixels; 0 lets each column fit its items.
		/// </summary>
		[DefaultValue( 0 )]
		public int ColumnWidth
		{
			get { return columnWidth; }
			set
			{
				columnWidth = value;
				Layout_();
			}
		}

		/// <summary>
		/// Height of each row in pixels; 0 lets each row fit its items.
		/// </summary>
		[DefaultValue( 0 )]
		public int RowHeight
		{
			get { return rowHeight; }
			set
			{
				rowHeight = value;
				Layout_();
			}
		}

		/// <summary>
		/// Lays the items out in the given number of rows and as many columns as that needs.
		/// </summary>
		public void SetRowsCalculateColumns( int rows )
		{
			if ( rows < 1 )
				throw new ArgumentOutOfRangeException( "rows" );
			this.rows = rows;
			Layout_();
		}

		private void SetItemNames()
		{
			for ( int i = 0; i < boxes.Length; i++ )
				boxes[i].Text = GetItemName( i, longItemsName );
		}

		private void Layout_()
		{
			table.SuspendLayout();
			table.Controls.Clear();
			table.RowCount = rows;
			table.ColumnCount = ( boxes.Length + rows - 1 ) / rows;
			table.ColumnStyles.Clear();
			for ( int c = 0; c < table.ColumnCount; c++ )
				table.ColumnStyles.Add( columnWidth > 0 ? new ColumnStyle( SizeType.Absolute, columnWidth ) : new ColumnStyle( SizeType.AutoSize ) );
			table.RowStyles.Clear();
			for ( int r = 0; r < rows; r++ )
				table.RowStyles.Add( rowHeight > 0 ? new RowStyle( SizeType.Absolute, rowHeight ) : new RowStyle( SizeType.AutoSize ) );
			for ( int i = 0; i < boxes.Length; i++ )
				table.Controls.Add( boxes[i], i / rows, i % rows );
			table.ResumeLayout();
		}

		private void box_CheckedChanged( object sender, EventArgs e )
		{
			if ( CheckChanged != null )
				CheckChanged( this, e );
		}
	}
}
