using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Licensing;

namespace WelmeVio.BA.Licensing
{
	/// <summary>
	/// The products this installation holds, sorted the way the licence screens and the upgrade
	/// check show them: products of the current product suite that are in force (active) or not
	/// (deactivated, expired), products of an earlier suite (legacy, to be reactivated after an
	/// upgrade), and for each capability the active product that grants it. Read once, at
	/// construction.
	/// </summary>
	public class LicenceControlController
	{
		private readonly Product[] products;

		public LicenceControlController()
		{
			products = ProductManager.GetInstance().Products ?? new Product[0];
		}

		/// <summary>
		/// A product issued for another product suite than this build's.
		/// </summary>
		public static bool IsLegacyProduct(Product product)
		{
			return product != null && product.ProductType != null
				&& !BALicenseManager.GetInstance().IsCurrentProductSuite(product);
		}

		public Product[] ActiveProducts
		{
			get { return products.Where(p => !IsLegacyProduct(p) && p.IsAvailable).ToArray(); }
		}

		public Product[] DeactivatedProducts
		{
			get { return products.Where(p => !IsLegacyProduct(p) && !p.IsAvailable).ToArray(); }
		}

		public Product[] LegacyProducts
		{
			get { return products.Where(IsLegacyProduct).ToArray(); }
		}

		/// <summary>
		/// Each capability (one bit of BACapabilities) that an active product grants, with the
		/// first active product granting it.
		/// </summary>
		public IEnumerable<KeyValuePair<BACapabilities, Product>> FeatureProducts
		{
			get
			{
				Product[] active = ActiveProducts;
				foreach (BACapabilities capability in Enum.GetValues(typeof(BACapabilities)))
				{
					uint bits = (uint)capability;
					// Only single capabilities: no None, no combinations.
					if (bits == 0 || (bits & (bits - 1)) != 0)
						continue;
					Product product = active.FirstOrDefault(p => p.ProductType != null && (p.ProductType.Capabilities & bits) != 0);
					if (product != null)
						yield return new KeyValuePair<BACapabilities, Product>(capability, product);
				}
			}
		}
	}
}
