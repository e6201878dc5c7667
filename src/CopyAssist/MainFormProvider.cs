using System.Windows.Forms;

using WelmeVio.HelperApplications;

namespace CopyAssist
{
	/// <summary>
	/// Provides other applications access to the CopyAssist dialog.
	/// </summary>
	public class MainFormProvider : IHasMainForm
	{
		/// <summary>
		/// Builds the same form as a stand-alone start; args are parsed the same way, first element
		/// skipped.
		/// </summary>
		public Form GetMainForm(params string[] args)
		{
			return Program.GetMainForm(args);
		}
	}
}
