/*
 * A placeholder text box that owns a ValidatorComponent and implements IValidatable. Validation
 * first converts the text through the validator and writes the converted text back, then validates
 * that result. ConvertText performs only the conversion step.
 */
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Validation;

namespace WelmeVio.BA.Windows.Forms
{
    /// <summary>
    /// A textbox that also has a validator component associated with it and performs validation.
    /// </summary>
    public class TextBoxWithValidator : TextBoxWithPlaceholder, IValidatable
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Created with the control; serialized as content so properties set in the designer on it
        /// are kept.
        /// </summary>
        private ValidatorComponent validator = new ValidatorComponent();

        public TextBoxWithValidator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the validator.
        /// </summary>
        /// <value>The validator.</value>
        [DefaultValue(""),
         Category("Custom"),
         DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ValidatorComponent Validator
        {
            get
            {
                return validator;
            }
        }
        
        /// <summary>
        /// Validates the textbox.
        /// </summary>
        /// <param name="errorStringList">The list of error strings.</param>
        /// <param name="abortValidation">Identifies that before continuing with the remainder of the validation the error should be fixed.</param>
        /// <param name="disableBypass">Identifies whether the error can be bypassed.</param>
        /// <returns><c>true</c> if the control passes all checks; <c>false</c> otherwise.</returns>
        public bool ValidateMe(System.Collections.Generic.List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            // Conversion comes first and can already set abortValidation; that flag is then passed
            // on to Validate, which sees the converted text.
            Text = validator.GetConvertedString(Text, ref abortValidation);
            return validator.Validate(Text, errorStringList, ref abortValidation, ref disableBypass);
        }

        /// <summary>
        /// Performs only text conversion during validation.
        /// </summary>
        public void ConvertText()
        {
            // The abort flag from conversion is discarded here, since no validation follows.
            bool abortValidation = false;
            Text = validator.GetConvertedString(Text, ref abortValidation);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
