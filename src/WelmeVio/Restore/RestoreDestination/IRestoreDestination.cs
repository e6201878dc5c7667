/*
 * Minimal destination contract that exposes only the ActuallyRestoring flag.
 */
using System.Windows.Forms;

namespace WelmeVio.Restore.RestoreDestination
{
    public interface IRestoreDestination
    {
        bool ActuallyRestoring { get; }
    }
}
