namespace LordaRio.UI.Common
{
    /// <summary>
    /// Where a wizard stands; a new WizardResult starts Ready.
    /// </summary>
    public enum WizardStatus
    {
        Ready
    }

    /// <summary>
    /// What a wizard was run for; a new WizardResult starts with Recover.
    /// </summary>
    public enum WizardFuctionality
    {
        Recover
    }
}
