/*
 * A combo box that checks its own text through an attached ValidatorComponent, so form validation
 * code can treat it as an IValidatable. ValidateMe first lets the validator convert Text, then
 * validates the converted text. Errors and the abort and bypass flags go back through the caller's
 * list and ref parameters.
 */
using WelmeVio.Windows.Forms.Validation;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelmeVio.BA.Windows.Forms
{
    public class ComboBoxWithValidator : ComboBox, IValidatable
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Created with the control and exposed only through the read-only Validator property, so
        /// the designer edits this instance's contents rather than replacing it.
        /// </summary>
        ValidatorComponent validator = new ValidatorComponent();

        #region Constructors and Destructor

        public ComboBoxWithValidator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Used when the control is placed in a component container, which then holds it with its
        /// other components.
        /// </summary>
        public ComboBoxWithValidator(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            InitializeComponent();
        }

        #endregion
        
        #region Public Properties

        /// <summary>
        /// Custom&lt; The validator object of this combo box</summary>
        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        [System.ComponentModel.Category("Custom")]
        public ValidatorComponent Validator
        {
            get { return validator; /* required for complex objects*/ }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// The converted string is written back to Text before validation, so the control shows it
        /// even when validation then fails. The validator's result is returned as is.
        /// </summary>
        public bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            Text = validator.GetConvertedString(Text, ref abortValidation);
            return validator.Validate(Text, errorStringList, ref abortValidation, ref disableBypass);
        }
        #endregion

        #region Disposal

        /// <summary>
        /// The container made in InitializeComponent is disposed only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion


        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // ComboBoxWithValidator 
            // 
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
