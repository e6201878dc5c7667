using System;
using System.Windows.Forms;
using WelmeVio.BA.EBS;
using WelmeVio.Globalization;

namespace PrineRexEBSAddIn
{
	/// <summary>
	/// The add-in's configuration: which registered PrineRex instances the page shows, and whether
	/// further remote registrations are refused (only white-listed addresses may connect). The
	/// choices are made on the instances and the authorizer in memory; the page sends them to the
	/// daemon on OK and reloads the stored settings on Cancel.
	/// </summary>
	public class EditConfigurationForm : Form
	{
		[LocalizedSetting] private static string lsTitle = "Edit addin configuration";
		[LocalizedSetting] private static string lsShownInstances = "Registered PrineRex instances shown:";
		[LocalizedSetting] private static string lsRefuseRegistrations = "Refuse further remote registrations";
		[LocalizedSetting] private static string lsOK = "OK";
		[LocalizedSetting] private static string lsCancel = "Cancel";

		private readonly CheckedListBox instancesList = new CheckedListBox();
		private readonly CheckBox lockDownCheckBox = new CheckBox();
		private readonly EBSServerInstance[] instances;

		static EditConfigurationForm()
		{
			LocalizedSettings.Load(typeof(EditConfigurationForm));
		}

		public EditConfigurationForm()
		{
			instances = PrineRexEBSAddInServer.Instance.RegisteredInstances;

			Text = lsTitle;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ClientSize = new System.Drawing.Size(360, 260);

			Label label = new Label { Text = lsShownInstances, Left = 10, Top = 10, Width = 340 };
			instancesList.SetBounds(10, 30, 340, 150);
			instancesList.CheckOnClick = true;
			foreach (EBSServerInstance instance in instances)
			{
				instancesList.Items.Add(instance.ServerDescription, instance.IsEnabled);
			}
			lockDownCheckBox.SetBounds(10, 190, 340, 20);
			lockDownCheckBox.Text = lsRefuseRegistrations;
			lockDownCheckBox.Checked = EBSRemotingAuthorizer.Instance.RestrictToWhiteListedAddresses;

			Button ok = new Button { Text = lsOK, DialogResult = DialogResult.OK, Left = 190, Top = 225 };
			Button cancel = new Button { Text = lsCancel, DialogResult = DialogResult.Cancel, Left = 275, Top = 225 };
			ok.Click += ok_Click;
			AcceptButton = ok;
			CancelButton = cancel;
			Controls.AddRange(new Control[] { label, instancesList, lockDownCheckBox, ok, cancel });
		}

		private void ok_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < instances.Length; i++)
			{
				instances[i].IsEnabled = instancesList.GetItemChecked(i);
			}
			EBSRemotingAuthorizer.Instance.RestrictToWhiteListedAddresses = lockDownCheckBox.Checked;
		}
	}
}
