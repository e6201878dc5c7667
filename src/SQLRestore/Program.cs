using System;
using System.Windows.Forms;

using WelmeVio.Globalization;
using WelmeVio.PrineRex;

namespace SQLRestore
{
	/// <summary>
	/// Starts the SQL restore: one window holding the restore wizard, which closes the window
	/// when the user closes the wizard.
	/// </summary>
	public class Program : PrineRexExceptionCatchingProgram
	{
		[LocalizedSetting]
		static string lsTitle = "PrineRex - SQL restore";

		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			new Program().Main();
		}

		protected override Form CreateMainForm()
		{
			SQLRestoreWizardControl wizard = new SQLRestoreWizardControl();
			Form form = new Form();
			form.Text = lsTitle;
			form.ClientSize = wizard.Size;
			form.StartPosition = FormStartPosition.CenterScreen;
			wizard.Dock = DockStyle.Fill;
			form.Controls.Add(wizard);
			return form;
		}
	}
}
