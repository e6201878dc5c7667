using System;
using System.Globalization;

namespace WelmeVio.Licensing
{
	/// <summary>
	/// Product types determine which product and target goes into the
	/// initalizing of a product key.
	/// </summary>
	/// <remarks>
	/// The capabilities of a product type are represented by bits,
	/// so product types are loaded, passed and used as objects.
	/// </remarks>
	[Serializable]
	public class ProductType
	{
		public readonly string ProductTypeCode;

        /// <summary>
        /// 1 Byte. This is reserved in the key-encoding/decoding scheme for the suite.
        /// </summary>
        private readonly byte ProductSuite;
        private ProductSuite _productSuite;

        /// <summary>
        /// Capabilities. This is 32 bits worth of capabilities sharable per product key
        /// that will not be sharable across product types.
        /// This may or may not be common across all product suites! This permits us to assign new 
        /// product keys that include new features, but were not part of the original product suite that was sold.
        /// Like a printer that has the ability to scan.
        /// </summary>
        public readonly uint Capabilities;

        public ProductSuite GetProductSuite()
        {
            // A missing or zero suite is rebuilt from the ProductSuite byte with useNewSuite
            // false.
            if (_productSuite == null || _productSuite.IsZero)
                _productSuite = new ProductSuite(ProductSuite, false);
            return _productSuite;
        }

        /// <summary>
        /// The 10 character shorthand for the for encoded product type.
        /// The first 2 characters represent which suite the product we sell is part of.
        /// The last 8 characters encode the capabilities of the product type.
        /// </summary>
        /// <param name="productTypeCode"></param>
        /// <param name="useNewSuite">Passed on to the decoded product suite.</param>
        public ProductType(string productTypeCode, bool useNewSuite)
        {
            // The stored code has its dashes removed, while the decode helpers below do their own
            // dash removal from the raw input.
            ProductTypeCode = productTypeCode.Replace("-", "");

            // decode the productTypeCode into the corresponding suite
            _productSuite = GetProductSuiteForProductType(productTypeCode, useNewSuite);

            // decode the productTypeCode into the corresponding capabilities bitmask
            Capabilities = GetCapabilitiesForProductType(productTypeCode);
        }

        public string ToInfoString()
        {
            return string.Format("Caps: {0}, Suite: {1}, TypeCode: {2}",
                Capabilities, GetProductSuite().ToInfoString(), ProductTypeCode);
        }

        public ProductType(ProductSuite productSuite, uint capabilities)
        {
            if (productSuite == null)
                throw new ArgumentNullException("productSuite");

            // Two hex chars for the suite plus eight for the capabilities give the 10 character
            // code, e.g. suite and 0x00000001 give "..00000001".
            ProductTypeCode = productSuite.EncodeTo2HexChars() + ActivationCode.EncodeNumberInHex(capabilities, 8);
            _productSuite = productSuite;
            Capabilities = capabilities;
        }

        public static uint TrialCapability
        {
            get { return 1 << 0; }
        }
        /// <summary>
        /// Convenience method to find out if this key type has the trial BIT set
        /// </summary>
        public bool IsATrial
        {
            get
            {
                // Bit 0 marks a trial; e.g. Capabilities 0x5 has bit 0 set, so it is a trial.
                return ((Capabilities & TrialCapability) == TrialCapability);
            }
        }
		/// <summary>
		/// Two types are equal when their dash-free codes match, which fits GetHashCode.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is ProductType))
				return false;
			return ((obj as ProductType).ProductTypeCode == ProductTypeCode);
		}

		public override int GetHashCode()
		{
			return ProductTypeCode.GetHashCode();
		}

        /// <summary>
        /// Decodes the first 2 characters that represent the SuiteID,
        /// and detects wether this product type can be used with our ActivationCode system.
        /// </summary>
        /// <param name="productTypeToTest">ProductType including the -'s</param>
        /// <param name="useNewSuite"></param>
        /// <returns></returns>
        public static ProductSuite GetProductSuiteForProductType(string productTypeToTest, bool useNewSuite)
        {
            string encodedKey = productTypeToTest.Replace("-", "");
            byte suiteNum;
            // Needs exactly 10 hex chars once dashes are gone; the first 2 parse to the suite
            // byte.
            if (encodedKey == null || encodedKey.Length != 10 ||
                !Byte.TryParse(encodedKey.Substring(0, 2), NumberStyles.HexNumber, null, out suiteNum))
                throw new ArgumentException("Invalid productKey passed to GetProductSuiteForProductKey", "productKey");

            return new ProductSuite(suiteNum, useNewSuite);
        }

        /// <summary>
        /// Decodes the last 8 characters which represent the capabilities of the key.
        /// </summary>
        /// <param name="productTypeToTest">ProductType including the -'s</param>
        /// <returns></returns>
        public static uint GetCapabilitiesForProductType(string productTypeToTest)
        {
            string encodedKey = productTypeToTest.Replace("-", "");
            uint capabilities;
            if (encodedKey == null || encodedKey.Length != 10 ||
                !UInt32.TryParse(encodedKey.Substring(2), NumberStyles.HexNumber, null, out capabilities))
                throw new ArgumentException("Invalid productKey passed to GetCapabilitiesForProductKey", "productKey");

            return capabilities;
        }
	}
}
