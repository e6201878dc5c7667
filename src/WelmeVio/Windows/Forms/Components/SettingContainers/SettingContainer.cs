using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Logging;
using WelmeVio.Windows.Forms.BorderedPanels;
using WelmeVio.Windows.Forms.Menus;
using WelmeVio.Windows.Forms.Validation;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// The base of the screens' setting panels. A subclass fills its controls from its setting
	/// in LoadMe, writes them back in SaveMe and checks them in ValidateMe, and sets HasChanged
	/// when the user edits anything. The base clears HasChanged on load and save, and checks
	/// the validatable controls it holds.
	/// </summary>
	public partial class SettingContainer : BorderedPanels.BorderedPanel, ISaveLoadableEndPoint, IValidatable, IMenuItemContainer
	{
		private bool hasChanged;

		public SettingContainer()
		{
			this.RectangleEdges = RectangleEdges.None;
		}

		/// <summary>
		/// Raised when a panel asks the window for a menu action, such as running the job now.
		/// </summary>
		public event MenuItemClickedEvent.MenuItemClickedEventHandler MenuItemClicked;

		protected virtual void OnMenuItemClicked(object sender, MenuItemClickedEventArgs args)
		{
			if (MenuItemClicked != null)
				MenuItemClicked(sender, args);
		}

		/// <summary>
		/// The category the panels log under: the UI components'.
		/// </summary>
		protected ILogCategory LogCategory
		{
			get { return new WindowsLC(); }
		}

		/// <summary>
		/// True while the form designer, not the program, shows the panel.
		/// </summary>
		[Browsable(false)]
		public bool InDesigner
		{
			get { return DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
		}

		private bool scrollLocked;

		/// <summary>
		/// When on, giving a control the focus does not scroll the container to show it.
		/// </summary>
		[DefaultValue(false)]
		public bool ScrollLocked
		{
			get { return scrollLocked; }
			set { scrollLocked = value; }
		}

		protected override Point ScrollToControl(Control activeControl)
		{
			if (scrollLocked)
				return AutoScrollPosition;
			return base.ScrollToControl(activeControl);
		}

		/// <summary>
		/// Raised when HasChanged takes another value.
		/// </summary>
		public event EventHandler HasChangedChanged;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool HasChanged
		{
			get { return hasChanged; }
			set
			{
				if (hasChanged == value)
					return;
				hasChanged = value;
				OnHasChangedChanged(EventArgs.Empty);
			}
		}

		protected virtual void OnHasChangedChanged(EventArgs e)
		{
			if (HasChangedChanged != null)
				HasChangedChanged(this, e);
		}

		/// <summary>
		/// What the subclass shows has just come from its setting, so nothing is changed yet.
		/// </summary>
		public virtual void LoadMe()
		{
			HasChanged = false;
		}

		/// <summary>
		/// What the subclass shows has just gone into its setting, so nothing is left unsaved.
		/// </summary>
		public virtual void SaveMe()
		{
			HasChanged = false;
		}

		/// <summary>
		/// Checks every validatable control this container holds, at any depth. Each one is
		/// asked even after one fails, so that all messages are collected, unless one sets
		/// abortValidation.
		/// </summary>
		public virtual bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
		{
			return ValidateChildren(this, errorStringList, ref abortValidation, ref disableBypass);
		}

		internal static bool ValidateChildren(Control parent, List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
		{
			bool result = true;
			foreach (Control control in parent.Controls)
			{
				if (abortValidation)
					break;
				IValidatable validatable = control as IValidatable;
				if (validatable != null)
				{
					if (!validatable.ValidateMe(errorStringList, ref abortValidation, ref disableBypass))
						result = false;
				}
				else if (!ValidateChildren(control, errorStringList, ref abortValidation, ref disableBypass))
				{
					result = false;
				}
			}
			return result;
		}
	}
}
