namespace WelmeVio.Custom
{
    /// <summary>
    /// Inherits every PrineRex link and switch; only the registry name and the owner differ.
    /// </summary>
    public class GoogleAdsCustomBuild : PrineRexCustomBuild
    {
        public override string Name
        {
            get
            {
                return "PrineRex-Web";
            }
        }

        protected override string[] Owners
        {
            get
            {
                // Owner "PRINEREXWEB" selects this build; "PRINEREX" selects the parent build.
                return new string[] { "PRINEREXWEB" };
            }
        }
    }
}
