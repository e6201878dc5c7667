using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// A setting container that stacks the controls it holds one below the other, each the full
	/// width, in the order Comparer gives (without one, by PositionPriority and then in the
	/// order added). It can colour them in alternate rows, and it loads, saves and checks the
	/// setting containers it holds with itself.
	/// </summary>
	public class FlowSettingContainer : AutosizingSettingContainer
	{
		private readonly List<Control> order = new List<Control>();
		private IComparer comparer;
		private Color normalBackColor = Color.White;
		private Color alternateBackColor = Color.Lavender;
		private bool alternateBackColorActive;
		private bool arranging;

		[Browsable(false)]
		[DefaultValue(null)]
		public IComparer Comparer
		{
			get { return comparer; }
			set
			{
				comparer = value;
				PerformLayout();
			}
		}

		public Color NormalBackColor
		{
			get { return normalBackColor; }
			set
			{
				normalBackColor = value;
				PerformLayout();
			}
		}

		public Color AlternateBackColor
		{
			get { return alternateBackColor; }
			set
			{
				alternateBackColor = value;
				PerformLayout();
			}
		}

		/// <summary>
		/// When on, the rows take NormalBackColor and AlternateBackColor in turn.
		/// </summary>
		[DefaultValue(false)]
		public bool AlternateBackColorActive
		{
			get { return alternateBackColorActive; }
			set
			{
				alternateBackColorActive = value;
				PerformLayout();
			}
		}

		public void Add(params Control[] controls)
		{
			SuspendLayout();
			foreach (Control control in controls)
			{
				if (control != null)
					Controls.Add(control);
			}
			ResumeLayout(true);
		}

		/// <summary>
		/// Takes out every control.
		/// </summary>
		public void Clear()
		{
			SuspendLayout();
			Controls.Clear();
			ResumeLayout(true);
		}

		public override bool HasChanged
		{
			get
			{
				if (base.HasChanged)
					return true;
				foreach (Control control in Controls)
				{
					ISaveLoadableEndPoint endPoint = control as ISaveLoadableEndPoint;
					if (endPoint != null && endPoint.HasChanged)
						return true;
				}
				return false;
			}
			set
			{
				base.HasChanged = value;
				if (!value)
				{
					foreach (Control control in Controls)
					{
						ISaveLoadableEndPoint endPoint = control as ISaveLoadableEndPoint;
						if (endPoint != null)
							endPoint.HasChanged = false;
					}
				}
			}
		}

		public override void LoadMe()
		{
			foreach (ISaveLoadableEndPoint endPoint in EndPoints())
				endPoint.LoadMe();
			base.LoadMe();
		}

		public override void SaveMe()
		{
			foreach (ISaveLoadableEndPoint endPoint in EndPoints())
				endPoint.SaveMe();
			base.SaveMe();
		}

		private List<ISaveLoadableEndPoint> EndPoints()
		{
			List<ISaveLoadableEndPoint> endPoints = new List<ISaveLoadableEndPoint>();
			foreach (Control control in Sorted())
			{
				ISaveLoadableEndPoint endPoint = control as ISaveLoadableEndPoint;
				if (endPoint != null)
					endPoints.Add(endPoint);
			}
			return endPoints;
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			order.Add(e.Control);
			SettingContainer container = e.Control as SettingContainer;
			if (container != null)
				container.HasChangedChanged += Child_HasChangedChanged;
			base.OnControlAdded(e);
		}

		protected override void OnControlRemoved(ControlEventArgs e)
		{
			order.Remove(e.Control);
			SettingContainer container = e.Control as SettingContainer;
			if (container != null)
				container.HasChangedChanged -= Child_HasChangedChanged;
			base.OnControlRemoved(e);
		}

		private void Child_HasChangedChanged(object sender, EventArgs e)
		{
			OnHasChangedChanged(e);
		}

		/// <summary>
		/// The controls in the order they are shown.
		/// </summary>
		private List<Control> Sorted()
		{
			List<Control> sorted = new List<Control>(order);
			if (comparer != null)
			{
				sorted.Sort(delegate(Control a, Control b) { return comparer.Compare(a, b); });
			}
			else
			{
				// List.Sort is not stable, so the order added decides between equal priorities.
				List<Control> added = new List<Control>(order);
				sorted.Sort(delegate(Control a, Control b)
				{
					int byPriority = PriorityOf(a).CompareTo(PriorityOf(b));
					return byPriority != 0 ? byPriority : added.IndexOf(a).CompareTo(added.IndexOf(b));
				});
			}
			return sorted;
		}

		private static int PriorityOf(Control control)
		{
			ExpandableSettingControl expandable = control as ExpandableSettingControl;
			return expandable == null ? (int)PositionPriority.Normal : (int)expandable.PositionPriority;
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			if (!arranging)
			{
				arranging = true;
				try
				{
					int y = Padding.Top + AutoScrollPosition.Y;
					int row = 0;
					foreach (Control control in Sorted())
					{
						if (!IsSetVisible(control))
							continue;
						y += control.Margin.Top;
						control.SetBounds(Padding.Left + control.Margin.Left, y, ClientSize.Width - Padding.Horizontal - control.Margin.Horizontal, control.Height);
						y += control.Height + control.Margin.Bottom;
						if (alternateBackColorActive)
							control.BackColor = (row % 2 == 0) ? normalBackColor : alternateBackColor;
						row++;
					}
				}
				finally
				{
					arranging = false;
				}
			}
			base.OnLayout(e);
		}
	}
}
