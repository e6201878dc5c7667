/*
 * Validates either one IValidatable or every IValidatable in a control collection, collecting
 * their messages into one shared list. Validate clears the list and then takes the path set by the
 * constructor used. Both paths fold each validator's bypass flag into allowIgnore, which is passed
 * to ValidateFailedPopup when failures are shown. Validate returns true when everything passes or
 * the user leaves the popup with Ignore.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Validation
{
    [Serializable]
    public class ValidateShell
    {
        public ValidateShell(IValidatable objectToValidate, IWin32Window owner)
        {
            this.objectToValidate = objectToValidate;
            this.owner = owner;
        }

        /// <summary>
        /// This constructor sets collection mode, and objectToValidate stays null.
        /// </summary>
        public ValidateShell(Control.ControlCollection controls, IWin32Window owner)
        {
            this.controls = controls;
            this.owner = owner;
            this.multipleObjectValidate = true;
        }

        //validate boolean
        bool showPopup = true;
        /// <summary>
        /// A reported bypass clears this flag, and only the setter sets it again, so it stays false
        /// for later Validate calls on this instance.
        /// </summary>
        bool allowIgnore = true;
        bool multipleObjectValidate;

        IWin32Window owner;

        IValidatable objectToValidate;
        System.Windows.Forms.Control.ControlCollection controls;

        /// <summary>
        /// Errors from the most recent call to Validate; the list is cleared at the start of each call.
        /// </summary>
        List<string> errorStrings = new List<string>();

        public bool ShowPopup
        {
            get { return this.showPopup; }
            set { this.showPopup = value; }
        }

        public bool AllowIgnore
        {
            get { return this.allowIgnore; }
            set { this.allowIgnore = value; }
        }

        public List<string> ErrorStrings
        {
            get { return errorStrings; }
        }

        public bool Validate()
        {
            errorStrings.Clear();
            if (multipleObjectValidate)
            {
                return ValidateMultiple(controls);
            }
            else
            {
                return ValidateSingle(objectToValidate);
            }
        }

        private bool ValidateSingle(IValidatable objectToValidate)
        {
            bool validateIgnored = false;
            bool bypassSet = false;
            
            bool allVerified = objectToValidate.ValidateMe(errorStrings, ref validateIgnored, ref bypassSet);

            this.allowIgnore &= !bypassSet;

            // A failure with no messages, or any failure while ShowPopup is false, returns false
            // without showing a popup.
            if ((!allVerified) && (errorStrings.Count > 0) && this.showPopup)
            {
                allVerified = ShowBypassValidateFailedPopup();
            }

            return allVerified;
        }

        private bool ValidateMultiple(Control.ControlCollection controls)
        {
            bool validateIgnored = false;
            bool bypassSet = false;
            bool allVerified = true;

            // Only direct items of the collection are checked, not their child controls, and
            // controls that are not IValidatable are skipped.
            foreach (Control ctrl in controls)
            {
                if (ctrl is IValidatable)
                {
                    // The &= still calls ValidateMe after an earlier failure, so messages from
                    // every control are collected; results true, false, true give false.
                    allVerified &= ((IValidatable)ctrl).ValidateMe(errorStrings, ref validateIgnored, ref bypassSet);
                }
            }

            this.allowIgnore &= !bypassSet;

            if ((!allVerified) && (errorStrings.Count > 0) && this.showPopup)
            {
                allVerified = ShowBypassValidateFailedPopup();
            }

            return allVerified;
        }

        private bool ShowBypassValidateFailedPopup()
        {
            using (ValidateFailedPopup popup = new ValidateFailedPopup(this.errorStrings, allowIgnore))
            {
                popup.ShowDialog(this.owner);
                // Any result other than Ignore, including Cancel from Escape, counts as a failure.
                if (popup.DialogResult == DialogResult.Ignore)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
