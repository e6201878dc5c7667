using System.Collections.Generic;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// A screen part that shows settings: it loads them into its controls, checks them and
	/// saves them back, and tells whether the user has changed anything since the last load.
	/// </summary>
	public interface ISaveLoadableEndPoint
	{
		bool HasChanged { get; set; }

		void LoadMe();

		void SaveMe();

		/// <summary>
		/// Adds a message to errorStringList for each wrong entry and returns false if there
		/// was any. abortValidation stops further checks; disableBypass forbids ignoring them.
		/// </summary>
		bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass);
	}
}
