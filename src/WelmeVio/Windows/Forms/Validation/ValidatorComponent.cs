using System;
using System.Collections.Generic;
using System.ComponentModel;
using WelmeVio.Windows.Forms.Validation.Validators;
using ConverterSet = WelmeVio.Windows.Forms.Validation.Converters.Converters;
using ValidatorSet = WelmeVio.Windows.Forms.Validation.Validators.Validators;

namespace WelmeVio.Windows.Forms.Validation
{
	/// <summary>
	/// The checks of one entry field: the conversions its text goes through first, the rules
	/// the result must meet, the name the messages call the field by, and whether a failure
	/// may be ignored by the user.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class ValidatorComponent
	{
		private string fieldDescription = string.Empty;
		private bool disableBypassOnFail;
		private readonly ValidatorSet validators = new ValidatorSet();
		private readonly ConverterSet converters = new ConverterSet();

		/// <summary>
		/// The field's name in the failure messages, such as "Password".
		/// </summary>
		[DefaultValue("")]
		public string FieldDescription
		{
			get { return fieldDescription; }
			set { fieldDescription = value; }
		}

		/// <summary>
		/// When on, a failure of this field cannot be ignored.
		/// </summary>
		[DefaultValue(false)]
		public bool DisableBypassOnFail
		{
			get { return disableBypassOnFail; }
			set { disableBypassOnFail = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ValidatorSet Validators
		{
			get { return validators; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ConverterSet Converters
		{
			get { return converters; }
		}

		/// <summary>
		/// The text after the field's conversions.
		/// </summary>
		public string GetConvertedString(string text, ref bool abortValidation)
		{
			return converters.Convert(text);
		}

		/// <summary>
		/// Checks the text against the field's rules, adding a message for each broken one.
		/// </summary>
		public bool Validate(string text, List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
		{
			if (abortValidation)
				return true;
			bool result = validators.Validate(text, fieldDescription, errorStringList);
			if (!result && disableBypassOnFail)
				disableBypass = true;
			return result;
		}
	}
}
