using System;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Restore;
using WelmeVio.Restore.RestoreDestination;

namespace PrineRexRestore.Confirmation.Controls
{
	/// <summary>
	/// Where the restore puts its files: the kinds of destination the restore offers in a list,
	/// and under it the chosen kind's own control (a folder, a server...). Each change gives the
	/// destination it makes.
	/// </summary>
	public class AlternateDestinationControl : UserControl
	{
		private readonly ComboBox typeComboBox = new ComboBox();
		private readonly Panel destinationPanel = new Panel();
		private readonly IProvideRestoreDestinationControls provider;
		private readonly RestoreDestinationType[] types;
		private IRestoreDestinationControl current;

		public event EventHandler<RestoreDestinationChangedEventArgs> DestinationChanged;

		public AlternateDestinationControl(IProvideRestoreDestinationControls provider)
		{
			this.provider = provider;
			types = provider.GetRestoreDestinationTypes();
			typeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			typeComboBox.Dock = DockStyle.Top;
			foreach (RestoreDestinationType type in types)
			{
				typeComboBox.Items.Add(LocalizedEnums.ToString(type));
			}
			destinationPanel.Dock = DockStyle.Top;
			destinationPanel.Height = 60;
			Controls.Add(destinationPanel);
			Controls.Add(typeComboBox);
			Height = typeComboBox.Height + destinationPanel.Height;
			typeComboBox.SelectedIndexChanged += typeComboBox_SelectedIndexChanged;
			if (types.Length > 0)
			{
				typeComboBox.SelectedIndex = 0;
			}
		}

		private void typeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (current != null)
			{
				current.DestinationChanged -= current_DestinationChanged;
			}
			destinationPanel.Controls.Clear();
			current = provider.GetRestoreDestinationControl(types[typeComboBox.SelectedIndex]);
			Control control = (Control)current;
			control.Dock = DockStyle.Fill;
			destinationPanel.Controls.Add(control);
			current.DestinationChanged += current_DestinationChanged;
			OnDestinationChanged(current.GetRestoreDestination());
		}

		private void current_DestinationChanged(object sender, RestoreDestinationChangedEventArgs e)
		{
			OnDestinationChanged(e.RestoreDestination);
		}

		private void OnDestinationChanged(IRestoreDestination destination)
		{
			if (DestinationChanged != null)
			{
				DestinationChanged(this, new RestoreDestinationChangedEventArgs(destination));
			}
		}
	}
}
