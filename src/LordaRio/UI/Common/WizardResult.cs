/*
 * Holds a wizard's outcome in public mutable fields, which the constructor starts out as not
 * ended, Ready, Recover mode, no execution needed and no result text.
 */
namespace LordaRio.UI.Common
{
    public class WizardResult
    {
        public bool Ended;
        public bool Activation { get; set; }
        public WizardStatus WizardStatus;
        public string WizardResultString;
        public WizardFuctionality WizardFunctionality;
        public bool WizardNeedExec;
        public int RecoveryResult;

        public WizardResult()
        {
            Ended = false;
            WizardStatus = WizardStatus.Ready;
            // Stays null unless assigned after construction, so readers must allow for a null
            // string.
            WizardResultString = null;
            this.WizardFunctionality = WizardFuctionality.Recover;
            WizardNeedExec = false;
            Activation = false;
            // Zero here matches the int default.
            RecoveryResult = 0;
        }
    }
}
