namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

	using WelmeVio.Globalization;

	/// <summary>
	/// Summary description for NonVirtualPathValidator.
	/// </summary>
	[Serializable]
	public class NonVirtualPathValidator : IValidator
	{
		/// <summary>
		/// Description of the error for a virtual path.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		static string vsVirtualPath;
	
		#region Constructors
		/// <summary>
		/// Static constructor. Initializes the localized settings in this class.
		/// </summary> 
		static NonVirtualPathValidator()
		{
			// The default text is assigned before loading so it remains in effect when no
			// localized value replaces it; the {0} placeholder receives the field description.
			vsVirtualPath = "{0} must be a non-virtual path, either drive-rooted or UNC";
			LocalizedSettings.Load(typeof(NonVirtualPathValidator));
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
			// Empty input passes so that emptiness is left to a separate content check; a null
			// input is not caught here and fails at StartsWith below.
			if (textToValidate == string.Empty)
				return true;

			// Input starting with "::{" is rejected as virtual; any other text passes, so this
			// check does not test that the path is well formed.
			if (textToValidate.StartsWith("::{"))
			{
				errorMessages.Add(string.Format(vsVirtualPath, fieldDescription));
				return false;
			}
			return true;
		}
		#endregion IValidator implementation
	}

}
