using WelmeVio.Restore;
using WelmeVio.FileCatalogue;

namespace WelmeVio.Lazarus.LazarusEngine
{
    /// <summary>
    /// factory
    /// </summary>
    class LazarusFileRestorerFactory
    {
        private static LazarusFileRestorerFactory _instance = new LazarusFileRestorerFactory();

        public static LazarusFileRestorerFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Returns null for any medium type other than Lazarus, so the caller can try other
        /// factories; the prompter and Exchange flag are unused.
        /// </summary>
        public LazarusFileRestorer Create(RestoreSelections selections, IPasswordPrompter<CatalogueID> passwordPrompter, bool hasEmbeddedExchangeEngine)
        {
            if (selections.BackupLocationInfo.MediumType == FileCatalogue.FileCatalogue.MediumType.Lazarus)
            {
                return new LazarusFileRestorer(selections);
            }
            else
            {
                return null;
            }
        }

    }
}
