/*
 * Supplies one product's fixed identity to the shared Software base: its base name, its product ID
 * and the registry key names for live and beta installs.
 */
namespace WelmeVio.Software {

    public class MultiSiteManagerSoftware : Software {

        //------------------------------------------------------------------------------------------------
        #region Constructors

        public MultiSiteManagerSoftware() {
            // Edition starts as an empty string, so it is not null after construction.
            edition = string.Empty;
        }
        #endregion

        //------------------------------------------------------------------------------------------------
        #region Abstract/Virtual Members

        public override string BaseProductName => baseProductName;

        public override string ProductID => ProductID_BAMM;

        protected override string RegistryKey_Live => "PrineRex MultiSite Manager";

        /// <summary>
        /// The beta key is the live key with " Beta" appended.
        /// </summary>
        protected override string RegistryKey_Beta => "PrineRex MultiSite Manager Beta";

        #endregion

        //------------------------------------------------------------------------------------------------
        #region Members

        // Multisite Manager
        static string baseProductName = "MultiSite Manager";
        #endregion
    }
}
