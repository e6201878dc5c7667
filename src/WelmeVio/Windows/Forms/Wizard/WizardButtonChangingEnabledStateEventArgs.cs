namespace WelmeVio.Windows.Forms.Wizard
{
    /// <summary>
    /// Event data for a wizard button whose enabled state is about to change.
    /// </summary>
    public class WizardButtonChangingEnabledStateEventArgs : IDesign.Threading.CancelEventArgs
    {
        private WizardAction button;
        private bool newEnabledValue;

        /// <summary>
        /// The parameterless constructor leaves Button at its default value and NewEnabledValue
        /// false.
        /// </summary>
        public WizardButtonChangingEnabledStateEventArgs()
        {
            // Cancel starts false, so handlers have to opt in to block the change.
            base.Cancel = false;
        }

        public WizardButtonChangingEnabledStateEventArgs(WizardAction button, bool enable)
        {
            base.Cancel = false;
            // The setters are protected, so only this class or a derived class can assign the
            // button and the new state.
            Button = button;
            NewEnabledValue = enable;
        }

        /// <summary>
        /// The button whose enabled state is changing
        /// </summary>
        public WizardAction Button
        {
            get
            {
                return button;
            }
            protected set
            {
                button = value;
            }
        }

        /// <summary>
        /// The enabled state the button is about to receive
        /// </summary>
        public bool NewEnabledValue
        {
            get
            {
                return newEnabledValue;
            }
            protected set
            {
                newEnabledValue = value;
            }
        }
    }
}
