/*
 * Defines the default PrineRex build, product ID "ba", whose empty edition makes its product name
 * "PrineRex Classic".
 */
using System;

namespace WelmeVio.Software
{
    public class PrineRexSoftware : Software
    {
        static string baseProductName = "PrineRex";

        public PrineRexSoftware()
        {
            this.edition = String.Empty;
        }

        public override string BaseProductName { get { return PrineRexSoftware.baseProductName; } }

        public override string ProductID { get { return ProductID_BA; } }

        /// <summary>
        /// These names end the BaseKey and BaseKeyBeta paths and their Wow6432Node forms.
        /// </summary>
        protected override string RegistryKey_Live { get { return "PrineRex"; } }
        protected override string RegistryKey_Beta { get { return "PrineRexBeta"; } }
    }
}
