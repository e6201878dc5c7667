// ReSharper disable once CheckNamespace
namespace WelmeVio.BA.Daemons.Core
{
    public interface IUseBAProxy
    {
        /// <summary>
        /// Gets and sets the daemon proxy used for calls.
        /// </summary>
        FlexibleBADaemonProxy BAProxy { get; set; }
    }
}
