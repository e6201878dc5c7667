using System;
using System.ComponentModel;

namespace WelmeVio.Daemons
{
    /// <summary>
    /// Flags combine, so IsRemoteReturnValue | ExecuteImmediatelyDontRequest = 3. Each new option
    /// needs its own bit.
    /// </summary>
    [Flags]
    [Serializable]
    public enum ParameterizedDaemonCommandOptions
    {
        // NO OPTIONS
        [Description("No options specified")]
        None = 0,
        // REMOTE RETURN VALUE
        [Description("Remote return value - retain as reference to remote AppDomain rather than NonRemote'ing it (default is local)")]
        IsRemoteReturnValue = 1,
        // EXECUTE IMMEDIATELY - DON'T REQUEST WITH DAEMON
        [Description("Execute immediately instead of passing to CommandDaemon.Request")]
        ExecuteImmediatelyDontRequest = 2,
        // EXECUTE ASYNCHRONOUSLY - the command waits its turn on the daemon's thread
        [Description("Execute asynchronously on the daemon's thread, as a request does")]
        ExecuteAsynchDontRequest = 4
    }
}
