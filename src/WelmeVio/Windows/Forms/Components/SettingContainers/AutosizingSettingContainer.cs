using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// A setting container that, when AllowAutoResize is on, makes itself as high as the
	/// controls it shows: the bottom of the lowest visible control plus ResizeMargin and the
	/// bottom padding, never lower than MinSize. It raises AutoResize after each such change.
	/// </summary>
	public class AutosizingSettingContainer : SettingContainer
	{
		private bool allowAutoResize;
		private int resizeMargin;
		private int minSize = 31;
		private bool resizing;

		/// <summary>
		/// Space a subclass keeps below its controls, besides ResizeMargin.
		/// </summary>
		protected int bottomPadding;

		/// <summary>
		/// Raised after the container has fitted its height to its controls.
		/// </summary>
		public event EventHandler AutoResize;

		[DefaultValue(false)]
		public bool AllowAutoResize
		{
			get { return allowAutoResize; }
			set
			{
				allowAutoResize = value;
				if (value)
					DoAutoResize();
			}
		}

		/// <summary>
		/// The space left below the lowest control.
		/// </summary>
		[DefaultValue(0)]
		public int ResizeMargin
		{
			get { return resizeMargin; }
			set
			{
				resizeMargin = value;
				DoAutoResize();
			}
		}

		/// <summary>
		/// The least height the container fits itself to.
		/// </summary>
		[DefaultValue(31)]
		public int MinSize
		{
			get { return minSize; }
			set
			{
				minSize = value;
				DoAutoResize();
			}
		}

		/// <summary>
		/// The height the controls need, from the top of the client area.
		/// </summary>
		protected virtual int GetContentHeight()
		{
			int bottom = 0;
			foreach (Control control in Controls)
			{
				if (!IsSetVisible(control) || control.Dock == DockStyle.Fill || control.Dock == DockStyle.Bottom)
					continue;
				bottom = Math.Max(bottom, control.Bottom - AutoScrollPosition.Y);
			}
			return bottom;
		}

		/// <summary>
		/// Whether the control itself is set visible. Control.Visible also reads false while the
		/// container is not shown yet, which would leave every control out of the height.
		/// </summary>
		protected static bool IsSetVisible(Control control)
		{
			if (control.Parent == null || control.Parent.Visible)
				return control.Visible;
			MethodInfo getState = typeof(Control).GetMethod("GetState", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null);
			if (getState != null)
				return (bool)getState.Invoke(control, new object[] { 2 });
			FieldInfo isVisible = typeof(Control).GetField("is_visible", BindingFlags.NonPublic | BindingFlags.Instance);
			if (isVisible != null)
				return (bool)isVisible.GetValue(control);
			return control.Visible;
		}

		/// <summary>
		/// Fits the height to the controls, laying them out first when performLayout is on.
		/// </summary>
		public void DoAutoResize(bool performLayout)
		{
			if (performLayout)
				PerformLayout();
			DoAutoResize();
		}

		/// <summary>
		/// Fits the height to the controls, if AllowAutoResize is on.
		/// </summary>
		public void DoAutoResize()
		{
			if (!allowAutoResize || resizing)
				return;
			resizing = true;
			try
			{
				int height = GetContentHeight() + resizeMargin + bottomPadding + Padding.Bottom + (Height - ClientSize.Height);
				height = Math.Max(height, minSize);
				if (height != Height)
				{
					Height = height;
				}
				OnAutoResize(EventArgs.Empty);
			}
			finally
			{
				resizing = false;
			}
		}

		/// <summary>
		/// Raises AutoResize without fitting the height again.
		/// </summary>
		protected void OnAutoResize()
		{
			OnAutoResize(EventArgs.Empty);
		}

		protected virtual void OnAutoResize(EventArgs e)
		{
			if (AutoResize != null)
				AutoResize(this, e);
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			DoAutoResize();
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			e.Control.SizeChanged += Child_LayoutChanged;
			e.Control.VisibleChanged += Child_LayoutChanged;
			e.Control.LocationChanged += Child_LayoutChanged;
		}

		protected override void OnControlRemoved(ControlEventArgs e)
		{
			e.Control.SizeChanged -= Child_LayoutChanged;
			e.Control.VisibleChanged -= Child_LayoutChanged;
			e.Control.LocationChanged -= Child_LayoutChanged;
			base.OnControlRemoved(e);
			DoAutoResize();
		}

		private void Child_LayoutChanged(object sender, EventArgs e)
		{
			DoAutoResize();
		}
	}
}
