using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// What a destination needs to build its setting controls: where the controls are shown, how a
    /// connection is tested, and the destination that wraps this one, if any.
    /// </summary>
    public class GetDestinationControlsOptions
    {
        public GetDestinationControlsOptions(IConnectionTesterInfo connectionTesterInfo, DestinationUIContextKind destinationUIContextKind, BackupDestination optionalDecorator)
        {
            ConnectionTesterInfo = connectionTesterInfo;
            DestinationUIContextKind = destinationUIContextKind;
            this.optionalDecorator = optionalDecorator;
        }

        public GetDestinationControlsOptions(IConnectionTesterInfo connectionTesterInfo, DestinationUIContextKind destinationUIContextKind)
            : this(connectionTesterInfo, destinationUIContextKind, null)
        {
        }

        public IConnectionTesterInfo ConnectionTesterInfo { get; private set; }

        public DestinationUIContextKind DestinationUIContextKind { get; private set; }

        /// <summary>
        /// The decorating destination whose controls hold this one's, or null.
        /// </summary>
        public readonly BackupDestination optionalDecorator;

        public ICanRequestProtectorAccess ProtectorAccess
        {
            get { return ConnectionTesterInfo == null ? null : ConnectionTesterInfo.ProtectorAccess; }
        }
    }
}
