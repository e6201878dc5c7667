using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WelmeVio.BA;
using WelmeVio.BA.Licensing;
using WelmeVio.Functional;
using WelmeVio.Licensing;
using WelmeVio.MSPProxy;
using WelmeVio.Preferences;
using WelmeVio.SupportedApplications;
using WelmeVio.Software;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using IDesign.Helpers;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
namespace WelmeVio.BA.WebServices.Api
{
	public class ProductDesc
	{
#region CTORS (1)
		public ProductDesc()
		{
		}
#endregion

		[Description("Product capability code")]
		public int CapabilityCode { get; set; }

		[Description("Product description")]
		public string ProductDescription { get; set; }
	}

	public class ProductsResponse : IHasResponseStatus
	{
		[Description("List of product descriptions")]
		public List<ProductDesc> ProductDescriptions { get; set; }
		[Description("List of products details")]
		public List<ProductsDetail> ProductsDetails { get; set; }

		[ResponseStatusDescription]
		public ResponseStatus ResponseStatus { get; set; }
	}

	public class ProductsService : RoutableRestServiceBase<Products, ProductsResponse>
	{
#region Methods (4) 

		public static WelmeVio.WebServices.Api.Link Link(MachineId machineId)
		{
			return new Products { MachineId = machineId }.GetLink();
		}

		// Private Methods (4) 

		private static List<Product> toProdList(IEnumerable<WelmeVio.Licensing.Product> products,
			MachineId machineId)
		{
			// Pairs every product with a null capability code so both overloads share one mapping;
			// the Zip stops at the shorter sequence, so all products are kept.
			return toProdList(products.Zip(EnumerableEx.Repeat<int?>(null)), machineId);
		}

		private static List<Product> toProdList(
			IEnumerable<Tuple<WelmeVio.Licensing.Product, int?>> products,
			MachineId machineId)
		{
			return products.Select(p => ProductService.MkProduct(p.Item1, p.Item2, machineId)).ToList();
		}

		private IEnumerable<KeyValuePair<BACapabilities, WelmeVio.Licensing.Product>> getFeatureProducts(
			LicenceControlController controller)
		{
			// Every capability passes through (this version has no Windows 2000 capability).
			return controller.FeatureProducts;
		}

		private static KeyValuePair<BACapabilities, WelmeVio.Licensing.Product> TransferProductKey(
			KeyValuePair<BACapabilities, WelmeVio.Licensing.Product> dest,
			KeyValuePair<BACapabilities, WelmeVio.Licensing.Product> src)
		{
			// Keeps the destination's capability key and builds its product from both, with the
			// source first, so the slot reports the other entry's key.
			return new KeyValuePair<BACapabilities, WelmeVio.Licensing.Product>(dest.Key,
				WelmeVio.Licensing.Product.CrossPollinate(src.Value, dest.Value));
		}

		// Protected Methods (4) 

		protected sealed override ProductsResponse ProcessGet(Products request)
		{
			var controller = new LicenceControlController();
			var machineId = request.GetMachineId();
			var featureProducts = getFeatureProducts(controller).ToList();

			// [ASB-9276] EXTERNAL - [ASB-FIX] If a trial product and non-trial product exist the primary
			// product key should be non-trial if valid (at the time asb only supported one aim product).
			// Since data de-duplication expired we should have only one set of these capabilities in the following
			// two dictionaries, but to be safe we check everything.
			var individualAiMCapIdx = featureProducts.FindIndex(x => x.Key == BACapabilities.ImagingNtbackup);
			// FindIndex returns -1 when a capability is absent, so the swap below runs only when
			// both imaging entries exist.
			var multipleAiMCapIdx = featureProducts.FindIndex(x => x.Key == BACapabilities.ERImagingClassic);
			if (individualAiMCapIdx >= 0 && multipleAiMCapIdx >= 0)
			{
				// p1 is the BAImage2 entry, which is the primary imaging slot; p2 is the BAImage
				// entry, which may supply the key.
				var p1 = featureProducts[multipleAiMCapIdx].Value;
				var p2 = featureProducts[individualAiMCapIdx].Value;

				// We choose featureProducts[multipleAiMCapIdx] as the primary aim product
				// We don't want an active trial to be the primary aim product(i.e featureProducts[multipleAiMCapIdx])
				// when there is a valid non-trial key. If that's the case, transfer the key from 
				// featureProducts[individualAiMCapIdx] to featureProducts[multipleAiMCapIdx] and make the
				// data consistent.
				if (!p2.IsInTrial && p2.NumDaysLeft >= 0 && p1.IsInTrial)
				{
					// export the valid key as featureProducts[multipleAiMCapIdx]
					featureProducts[multipleAiMCapIdx] = TransferProductKey(featureProducts[multipleAiMCapIdx], featureProducts[individualAiMCapIdx]);
				}
				else if (p1.NumDaysLeft < 0 && p2.NumDaysLeft >= 0)
				{
					// export the valid key as featureProducts[multipleAiMCapIdx]
					featureProducts[multipleAiMCapIdx] = TransferProductKey(featureProducts[multipleAiMCapIdx], featureProducts[individualAiMCapIdx]);
				}
				else
				{
					// Do nothing.
					// If we have an active valid key and an active but invalid key, this means that some susbcription
					// has expired but not enough to trigger a grace period. We can export the non-expired part of
					// the active valid key to featureProducts[individualAiMCapIdx], but I'm not sure this is any better
					// than doing nothing. Specifically, if one tries to activate a new trial subscription, it will
					// actually change featureProducts[individualAiMCapIdx] if we copy our existing trial.
					// If we copy our active trial in the featureProducts[individualAiMCapIdx] dictionary it would still
					// just be replaced in highly unlikely scenario of a new search using the hybrid 15 installer.
					// For safety we'll leave this scenario however and do nothing for now.
				}
			}



			// Filled by GetBackupCareExpiry through out parameters; the value is passed through to
			// the response unchanged.
			int backupCareTimeRemaining;
			BackupCareLicenseType backupCareLicenseType;
			BAProductManager.GetInstance().GetBackupCareExpiry(out backupCareTimeRemaining,
				out backupCareLicenseType);
			var info = MSPHelper.GetInfo();

			// Defaults to the current time, so a machine with a blank or whitespace primary key
			// reports an expiry of now, not a null.
			var expiryDatePrimaryProduct = WelmeVio.DateTimeEx.Now;
			if (!string.IsNullOrWhiteSpace(ProductManager.GetInstance().PrimaryProductKey))
			{
				expiryDatePrimaryProduct = WelmeVio.Licensing.ActivationManager.GetInstance().ExpirationDate(
					ProductManager.GetInstance().PrimaryProductKey
				);
			}

			// ProductDescriptions and FeatureProducts are built from the same adjusted list, so
			// both reflect any key moved to BAImage2.
			return new ProductsResponse
			{
				ProductDescriptions = featureProducts.Select(p => new ProductDesc { CapabilityCode = (int)p.Key, ProductDescription = p.Value.ProductDescription}).ToList(),

				ProductsDetails = new List<ProductsDetail>
				{
					new ProductsDetail
					{
						// Uses the raw request MachineId, while the product mapping uses the
						// parsed value from GetMachineId.
						MachineId = request.MachineId,
						MachineName = WebService.Instance.MachineName,
						SiteId = WebService.Instance.SiteId,

						PrineRexVersion = BasicPreferences.GetInstance().VersionNumber,
						PrineRexInternalVersion = BasicPreferences.GetInstance().InternalVersion,
						IsBetaVersion = BetaVersion.Instance.IsBetaVersion,

						SoftwareEdition = Software.Software.Instance.Edition,
						BackupCareRemaining = backupCareTimeRemaining,
						BackupCareRemainingType = backupCareLicenseType,

						ActiveProducts = toProdList(controller.ActiveProducts, machineId),
						DeactivatedProducts = toProdList(controller.DeactivatedProducts, machineId),
						LegacyProducts = toProdList(controller.LegacyProducts, machineId),
						FeatureProducts =
							toProdList(featureProducts.Select(p => Tuple.Create(p.Value, (int?)p.Key)), machineId),

						IsMSP = info.IsMSP,
						LastCheckDateMSP = info.LastCheckDate,
						LastCheckSuccessfulMSP = info.LastCheckSuccessful,
						ClientMSP = info.Client,
						SiteMSP = info.Site,
						VerifiedHostnameMSP = info.VerifiedComputerName,
						InstallationIdMSP = info.MSPInstallID,
						NextCheckDateMSP = info.NextCheckDate,
						ExpiryDatePrimaryProduct = expiryDatePrimaryProduct
					}
				}
			};
		}

		protected override RestServiceBase<Products, ProductsResponse>.HelperBase RestServiceHelper
		{
			get { return new Helper(); }
		}

		// Private Methods (1) 

		private ProductsDetail updateCapabilityCodes(ProductsDetail pd)
		{
			// Fills in missing capability codes in merged details. It checks only the first entry:
			// if that one already has a code, the list is left as it is.
			if (pd.FeatureProducts.Count > 0)
			{
				if (!pd.FeatureProducts[0].CapabilityCode.HasValue)
				{
					var controller = new LicenceControlController();
					// Matches codes to products by position against this host's feature list, so
					// it assumes the other machine returned its products in the same order; Zip
					// stops at the shorter of the two.
					var capCodes = getFeatureProducts(controller).Select(p => p.Key);

					foreach (var i in EnumerableEx.Zip(pd.FeatureProducts, capCodes))
						if (!i.Item1.CapabilityCode.HasValue)
							i.Item1.CapabilityCode = (int)i.Item2;
				}
			}

			return pd;
		}

		protected override Maybe<RoutableRestServiceBase<Products, ProductsResponse>.AccumulateResponsesDelegate>
			AccumulateResponsesFunc()
		{
			// Merges the per-machine responses. Null lists and null entries are skipped,
			// descriptions are de-duplicated by capability code, and details by machine id; where
			// duplicates exist, the first response seen wins.
			return
				Maybe<RoutableRestServiceBase<Products, ProductsResponse>.AccumulateResponsesDelegate>.Just(
					(request, responses) =>
						new ProductsResponse
						{
							ProductDescriptions =
								responses
								.Select(r => new {r, pdescs = r.ProductDescriptions})
									.Where(a => a.pdescs != null).SelectMany(a => a.pdescs, (a, pdesc) => new {a, pdesc})
									.Where(a => a.pdesc != null).Select(a => a.pdesc)
									.DistinctBy(p => p.CapabilityCode)
									.ToList(),

							ProductsDetails =
								responses
								.Select(r => new {r, pds = r.ProductsDetails})
									.Where(a => a.pds != null).SelectMany(a => a.pds, (a, pd) => new {a, pd})
									.Where(a => a.pd != null).Select(a => a.pd)
									.DistinctBy(x => x.MachineId)
									.Select(pd => updateCapabilityCodes(pd.InjectMachineName().InjectSiteId()))
									.ToList()
						});
		}

		// Nested Types (1) 

		public class Helper : RestServiceBase<Products, ProductsResponse>.HelperBase
		{
			/// <summary>
			/// Responses are cached per machine id, for the MediumShort expiry.
			/// </summary>
			public override bool CacheIsEnabled { get { return true; } }

			public override TimeSpan? CacheExpiryTimeSpan(Products request)
			{
				return CacheExpiry.MediumShort;
			}

			protected override IEnumerable<string> GetKeyFields(Products request)
			{
				return CollectKeys(request.MachineId);
			}
		}
#endregion
	}
}
