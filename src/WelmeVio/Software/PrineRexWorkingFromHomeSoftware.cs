/*
 * Defines the working-from-home build, product ID "wfh", whose product name reads "PrineRex
 * Desktop" from its edition.
 */
namespace WelmeVio.Software
{
    class PrineRexWorkingFromHomeSoftware : PrineRexSoftware
    {
        public PrineRexWorkingFromHomeSoftware()
        {
            this.edition = Edition_WFH;
        }

        public override string ProductID { get { return ProductID_WFH; } }
    }
}
