namespace WelmeVio.Software
{
    public class PrineRexDesktopSoftware : PrineRexSoftware
    {
        public PrineRexDesktopSoftware()
        {
            // Runs after the base constructors, so ApplicationName was already set from the empty
            // edition and stays "PrineRex", while ProductName becomes "PrineRex Desktop".
            this.edition = Edition_Desktop;
        }

        /// <summary>
        /// Registry key under which this build is stored in the builds table (lower-cased there).
        /// </summary>
        public override string ProductID { get { return ProductID_BADesktop; } }
    }
}
