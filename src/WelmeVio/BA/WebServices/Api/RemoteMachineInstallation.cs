/*
 * Defines the request and response shapes for a ServiceStack endpoint that installs and configures
 * PrineRex on a remote host and reports on that operation. A single RemoteMachineInstallation
 * object carries both the caller's inputs (target host, credentials, installer path, configuration
 * options) and the status fields filled in while the operation runs (Version, Progress, Step,
 * errors). Clients start an install with PUT and later query or remove it by ID with GET or
 * DELETE. Replies wrap the installation object in RemoteMachineInstallationResponse together with
 * a ResponseStatus and the list of operation IDs still tracked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.Logging;
using System.ComponentModel;
using ServiceStack.Api.Swagger;
using System.IO;
using ServiceStack.Common;

using WelmeVio.BA.WebServices.Api;


namespace WelmeVio.BA.WebServices.Api {
/// <summary>
/// Status record for one install operation. It repeats the progress, error and step fields of
/// RemoteMachineInstallation and keeps the full request in Info, so status can be reported together
/// with the parameters that started the operation.
/// </summary>
public class InstallProgress: IHasAsyncStatus, IHasAsyncInfoStatus<RemoteMachineInstallation> {
    public AsyncProgressState Progress { get; set; }
    public string ErrorMessage { get; set; }
    public string ErrorCode { get; set; }
    public InstallStep Step { get; set; }
    public RemoteMachineInstallation Info { get; set; }
}
    /// <summary>
    /// Install and configure PrineRex on remote machine
    /// 
    /// If the ID is supplied, retrieve the status of the installation operation with that ID.
    /// </summary>
    [Authenticate]
    [MachineNotFoundApiResponse]
    [Route("/remotemachine/{MachineId}/{Hostname}", "GET",
        Summary = "Remote machine installation details",
        Notes = "Works via PowerShell remoting, so doesn't need machine to have BA installed.")]
    [Route("/remotemachine/{MachineId}/{Hostname}/{ID}", "GET",
        Summary = "Current progress of installation on machine", Notes = "Use returned InstallID from initial PUT request")]
    [Route("/remotemachine/{MachineId}/{Hostname}/{Action}", "PUT",
        Summary = "Install and configure PrineRex on a remote machine",
        Notes = "Install and configure PrineRex on a remote machine")]
    [Route("/remotemachine/{MachineId}/{Hostname}/{ID}", "DELETE",
        Summary = "Remove a completed install operation from the list of ops")]
    public class RemoteMachineInstallation : IHasMachineId, IHasAsyncID, IHasAsyncStatus, IReturn<RemoteMachineInstallationResponse> {
        /// <summary>
        /// Identifies the machine that handles the request. The host being installed is given
        /// separately in Hostname and HostMachineId.
        /// </summary>
        [MachineApiMember]
        public string MachineId { get; set; }

        /// <summary>
        /// This flag and KnownReachableOnly carry the same API member attribute, so both are
        /// documented together as options that limit how long or how widely hosts are probed.
        /// </summary>
        [KnownReachableOnlyApiMember]
        public bool UseShortTimeout { get; set; }
        
        [KnownReachableOnlyApiMember]
        public bool KnownReachableOnly { get; set; }

        /// <summary>
        /// Route segment on every verb. For a PUT it names the install target by machine name or IP
        /// address.
        /// </summary>
        [ApiMember(Description = "Target Host Name", IsRequired = true, ParameterType = "path", DataType="string")]
        [Description("For installs, target Machine's Name or IP Address")]
        public string Hostname { get; set; }

        /// <summary>
        /// Sent only in the body. It identifies a host that already has an installation, so the
        /// request can update that host instead of installing fresh.
        /// </summary>
        [ApiMember(Description = "Remote Host's MachineID", IsRequired = false, ParameterType="body", DataType="string")]
        [Description("Remote Host's MachineID - for updating existing installations")]
        public string HostMachineId { get; set; }

        /// <summary>
        /// Only the PUT route has an Action segment. The GET and DELETE routes put the ID in the
        /// same path position, and the HTTP verb decides which property that segment fills.
        /// </summary>
        [ApiMember(Description="Install action", IsRequired = true, ParameterType="path", DataType="string", Verb="PUT")]
        [Description("Installation action: 'Update' ('DotNet' or 'BA')")]
        public string Action { get; set; }

        /// <summary>
        /// Set from the path on GET and DELETE. An empty value on GET asks for machine details,
        /// while a value looks up the progress of the operation that the initial PUT returned.
        /// </summary>
        [ApiMember(Description="Installation ID", IsRequired = false, ParameterType="path", DataType="string", Verb="GET")]
        [Description("Installation ID - use to look up progress of a specific install operation")]
        public string ID { get; set; }

        /// <summary>
        /// User, Domain and Password are the account used to reach the remote host. They differ
        /// from the BUI credentials below, which are configured on the host during the install.
        /// </summary>
        [ApiMember(Description = "Remote User Account", IsRequired = false, ParameterType="body", DataType="string")]
        [Description("Remote User Account")]
        public string User { get; set; }
        [ApiMember(Description = "Remote User Domain", IsRequired = false, ParameterType="body", DataType="string")]
        [Description("Remote User Domain")]
        public string Domain { get; set; }
        [ApiMember(Description = "Remote User Password", IsRequired = false, ParameterType="body", DataType="string")]
        [Description("Remote User Password")]
        public string Password { get; set; }

        /// <summary>
        /// The path is read on the machine serving the API, not on the remote host.
        /// </summary>
        [ApiMember(Description="Local Path to BA Installer", IsRequired = true, ParameterType="body", DataType="string", Verb="PUT")]
        [Description("Local Location of BA Installer to Install on Remote Machine")]
        public string InstallerPath { get; set; }

        /// <summary>
        /// The fields from here through Step are output rather than input. They are filled in as
        /// the remote host is inspected and the operation advances, and they come back through the
        /// response Info.
        /// </summary>
        [Description("Version of BA installed on remote machine")]
        public string Version { get; set; }

        [Description("Is .NET Version 4 installed on the remote machine")]
        public bool DotNetInstalled { get; set; }

        /// <summary>
        /// The allowable-values attribute makes the API documentation list the members of
        /// AsyncProgressState as the possible values.
        /// </summary>
        [Description("Progress of installation to machine")]
        [ApiAllowableValues("InstallProgress", typeof(AsyncProgressState))]
        public AsyncProgressState Progress { get; set; }

        [Description("Any error detected during installation")]
        public string ErrorMessage { get; set; }

        [Description("Any error code detected during installation")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Shows which stage is running. Read it together with Progress and ErrorMessage to see
        /// where an install stopped.
        /// </summary>
        [Description("Currently executing step")]
        public InstallStep Step { get; set; }

        /// <summary>
        /// Required on PUT. It controls whether BACA is enabled during the install, and the
        /// optional BACA fields that follow only matter when this is set.
        /// </summary>
        [ApiMember(Description="Enable BACA during installation", IsRequired = true, ParameterType="body", DataType="boolean", Verb="PUT")]
        [Description("Enable BACA")]
        public bool BACAEnabled { get; set; }

        [ApiMember(Description="Enable BACA remote console during installation", IsRequired = false, ParameterType="body", DataType="boolean", Verb="PUT")]
        [Description("Enable the BACA remote console")]
        public bool BACAEnableRemoteConsole { get; set; }

        /// <summary>
        /// This property and the four after it are marked Obsolete. They remain on the contract so
        /// that older clients can still send them, but each one is documented as obsolete.
        /// </summary>
        [ApiMember(Description="Obsolete - BACA port number to configure during installation", IsRequired = false, ParameterType="body", DataType="integer", Verb="PUT")]
        [Description("Obsolete - BACA port number")]
        [Obsolete]
        public int BACAPort { get; set; }

        [ApiMember(Description="Obsolete - Enable BACA HTTPS during installation", IsRequired = false, ParameterType="body", DataType="boolean", Verb="PUT")]
        [Description("Obsolete - Use HTTPS for BACA webservice")]
        [Obsolete]
        public bool BACAUseHttps { get; set; }

        [ApiMember(Description="Obsolete - SSL thumbprint to use for BACA SSL", IsRequired = false, ParameterType="body", DataType="string", Verb="PUT")]
        [Description("Obsolete - BACA SSL Thumbprint")]
        [Obsolete]
        public string BACASSLThumb { get; set; }

        [ApiMember(Description="Obsolete - BACA username to configure during installation", IsRequired = false, ParameterType="body", DataType="string", Verb="PUT")]
        [Description("Obsolete - BACA username")]
        [Obsolete]
        public string BACAUsername { get; set; }

        [ApiMember(Description="Obsolete - BACA user password to configure during installation", IsRequired = false, ParameterType="body", DataType="string", Verb="PUT")]
        [Description("Obsolete - BACA user password")]
        [Obsolete]
        public string BACAPassword { get; set; }

        [ApiMember(Description="Open BACA ports in Windows Firewall during installation", IsRequired = false, ParameterType="body", DataType="boolean", Verb="PUT")]
        [Description("Set true to open BACA ports in Windows firewall")]
        public bool BACAOpenFirewall { get; set; }

        /// <summary>
        /// A free-text label stored on the site controller for this machine.
        /// </summary>
        [ApiMember(Description="Comment to use for this machine on the site controller", IsRequired = false, ParameterType="body", DataType="boolean", Verb="PUT")]
        [Description("Comment to use for this machine on the site controller")]
        public string BACAComment { get; set; }

        /// <summary>
        /// If BUIUsername is left empty, the service runs under the Local System account. BUIDomain
        /// and BUIPassword go with this username.
        /// </summary>
        [ApiMember(Description = "Backup User Identity username to configure during installation. If not specified, use Local System Account.", IsRequired = false, ParameterType="body", DataType="string", Verb="PUT")]
        [Description("Backup User Identity username")]
        public string BUIUsername { get; set; }

        [ApiMember(Description = "Backup User Identity user domain to configure during installation", IsRequired = false, ParameterType="body", DataType="string", Verb="PUT")]
        [Description("Backup User Identity user domain")]
        public string BUIDomain { get; set; }

        [ApiMember(Description = "Backup User Identity password to configure during installation", IsRequired = false, ParameterType="body", DataType="string", Verb="PUT")]
        [Description("Backup User Identity password")]
        public string BUIPassword { get; set; }
    }

    /// <summary>
    /// The GET, PUT and DELETE routes all return this type. Info holds the installation object with
    /// its status fields filled in, and ResponseStatus carries any error in ServiceStack's standard
    /// form.
    /// </summary>
    public class RemoteMachineInstallationResponse : IHasResponseStatus, IHasAsyncInfoStatus<RemoteMachineInstallation>, IHasAsyncIDList {
        [Description("The machine info")]
        public RemoteMachineInstallation Info { get; set; }

        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Lists the IDs of operations still being tracked. A client can pass each one as ID on a
        /// GET to poll it, or on a DELETE to remove a completed entry.
        /// </summary>
        [Description("List of ongoing operation IDs")]
        public List<string> AsyncIDs { get; set; }
    }
}
