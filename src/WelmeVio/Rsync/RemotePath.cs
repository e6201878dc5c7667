using WelmeVio.Traverser;

namespace WelmeVio.Rsync {
    /// <summary>
    /// Represents a path on a host that can be accessed through another program
    /// such as rsync or ssh.
    /// </summary>
    public interface IRemotePath : ICygwinPath {
        RemotePath.PathKind Kind { get; }
        /// <summary>
        /// This is the string accepted by rsync, etc.
        /// For example, user@localhost:D:\foo or /cygdrive/c/foo
        /// </summary>
        string UserAtHost { get; }
    }
    /// <summary>
    /// Implemented by IRemotePath types that have a password.
    /// </summary>
    public interface IHasPassword {
        /// <summary>
        /// Kept apart from IRemotePath so only path kinds that carry a password need to provide
        /// one.
        /// </summary>
        string Password { get; }
    }
}
