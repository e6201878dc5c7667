/*
 * Gives the PrineRexSoftware base fixed values for the Kamino product: its product ID, live and
 * beta registry key names, base product name and two pipe names.
 */
using WelmeVio.Software;
using System.Security.Principal;

namespace WelmeVio.Software
{
    public class KaminoSoftware : PrineRexSoftware
    {
        /// <summary>
        /// The base constructor runs first, so the edition and diagnostics defaults set here
        /// replace any values it assigned.
        /// </summary>
        public KaminoSoftware() : base()
        {
            edition = string.Empty;
            AutoSubmitDiagnostics = false;
        }

        public override string ProductID
        {
            get { return ProductID_Kamino; }
        }

        protected override string RegistryKey_Live
        {
            get
            {
                return "PrineRexER";
            }
        }

        protected override string RegistryKey_Beta
        {
            get
            {
                return "PrineRexERBeta";
            }
        }

        public override string BaseProductName
        {
            get { return baseProductName; }
        }

        public override string PipeNameCoreService
        {
            get
            {
                return "welmeviocoreserviceer";
            }
        }

        public override string PipeNameBAService
        {
            get
            {
                return "baserviceer";
            }
        }

        /// <summary>
        /// Static, so all instances share this name through BaseProductName.
        /// </summary>
        static string baseProductName = "PrineRex ER";
    }
}
