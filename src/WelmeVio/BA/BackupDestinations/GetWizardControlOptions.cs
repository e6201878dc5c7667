using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// What a destination needs to build its page of the job wizard.
    /// </summary>
    public class GetWizardControlOptions
    {
        public GetWizardControlOptions(IConnectionTesterInfo connectionTesterInfo, bool spaceDotValidationEnabled)
        {
            ConnectionTesterInfo = connectionTesterInfo;
            SpaceDotValidationEnabled = spaceDotValidationEnabled;
        }

        public GetWizardControlOptions(IConnectionTesterInfo connectionTesterInfo)
            : this(connectionTesterInfo, false)
        {
        }

        public IConnectionTesterInfo ConnectionTesterInfo { get; private set; }

        /// <summary>
        /// True where the path the user types must pass the check for folders ending in a space or dot.
        /// </summary>
        public bool SpaceDotValidationEnabled { get; private set; }

        public ICanRequestProtectorAccess ProtectorAccess
        {
            get { return ConnectionTesterInfo == null ? null : ConnectionTesterInfo.ProtectorAccess; }
        }
    }
}
