/*
 * Carries a handler's decision back to the step that raised the event. Cancel defaults to false
 * and PassValidation to true.
 */
using System;

namespace SettingsMigrator
{
    public class ValidationEventArgs : EventArgs
    {
        private bool cancel;

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        public bool PassValidation
        {
            get { return passValidation; }
            set { passValidation = value; }
        }

        private bool passValidation = true;
    }
}
