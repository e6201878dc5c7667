/*
 * Declares an abstract base class whose only member is an empty protected constructor.
 */
namespace WelmeVio.BA.BackupEngines {
    public abstract class DirBasedEngine
    {
        #region Constructors

        protected DirBasedEngine()
        {
        }

        #endregion
    }
}
