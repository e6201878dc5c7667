/*
 * A text box that splices text in at the caret and owns a validator, which rewrites the content by
 * conversion and then checks the rewritten text, adding errors to a caller's list.
 */
using System.ComponentModel;
using WelmeVio.Windows.Forms.Validation;
using System.Collections.Generic;

namespace WelmeVio.Windows.Forms.Components {

    public class TextBoxWithInsert : TextBoxWithPlaceholder, IValidatable {
        
        ValidatorComponent validator = new ValidatorComponent();

        [DefaultValue("")]
        [Category("Custom")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ValidatorComponent Validator
        {
            get { return this.validator; }
        }

        public void InsertText(string text) {
            // The caret splits the text and any selection is kept, not replaced: "abcd" with caret
            // 2 and "X" gives "abXd".
            int position = this.SelectionStart;
            string leftString = this.Text;
            string left = leftString.Substring(0, position);
            this.Text = left + text + leftString.Substring(position);
        }

        public void ConvertText() {
            bool abortValidation = false; // dont care here
            this.Text = this.validator.GetConvertedString(this.Text, ref abortValidation);
        }

        public bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass) {
            // Conversion is written back before validating, so the box keeps the converted text
            // even when validation then fails.
            this.Text = this.validator.GetConvertedString(this.Text, ref abortValidation);
            return this.validator.Validate(this.Text, errorStringList, ref abortValidation, ref disableBypass);
        }
    }
}
