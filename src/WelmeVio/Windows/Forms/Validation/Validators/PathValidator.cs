namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;

	using WelmeVio.Globalization;
	using WelmeVio.IO;

	/// <summary>
	/// Summary description for PathValidator.
	/// </summary>
	[Serializable]
	public class PathValidator : IValidator
	{
		private static readonly string hostString = "\\\\.host";

		/// <summary>
		/// Description of the error for an invalid path.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string NotPathText;
	
		#region Constructors
		/// <summary>
		/// Static constructor. Initializes the localized settings in this class.
		/// </summary> 
		static PathValidator()
		{
			// Default message, assigned before the localized settings load so it is used when no
			// localized value overrides it; {0} is the field description.
			NotPathText = "{0} is not a valid path.";
			LocalizedSettings.Load(typeof(PathValidator));
		}
		#endregion
			
		#region IValidator implementation
		/// <summary>
		/// Check the input string against this IValidator instance's specific criteria.
		/// </summary>
		/// <param name="textToValidate">A string to be validated. This method does not change this string, it is ByVal.</param>
		/// <param name="fieldDescription">A descriptive name of the data, similar to a column header or name; for example: if the string represents the data in a textbox being validated, fieldDescription would be &quot;Port number&quot;.</param>
		/// <param name="errorMessages">A list that receives descriptions of the validation errors.</param>
		/// <returns>Returns <b>true</b> if all validation criteria are met or <b>false</b> if not.</returns>
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			// Empty input is accepted here; requiring a value is the job of a separate content
			// check.
			if (textToValidate == string.Empty)
				return true;

			// Ignore a leading "\\.host" as we simply strip when actually converting to a path
			if (textToValidate.StartsWith(hostString))
				return true;

			// Only reached for non-empty text without the "\\.host" prefix, so PathHandler never
			// sees those inputs.
			if (PathHandler.IsValidPath(textToValidate))
				return true;

			// The message is appended to the caller's list, so several validators can report into
			// one list.
			errorMessages.Add(string.Format(NotPathText, fieldDescription));
			return false;
		}
		#endregion IValidator implementation
	}

}
