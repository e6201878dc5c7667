using System;
using WelmeVio.Licensing;

namespace WelmeVio.BA.Licensing
{
	/// <summary>
	/// Answers whether this installation is licensed for a capability: an unexpired activation
	/// code of the current product suite grants it, or, where a trial counts, an unexpired trial
	/// code. Nothing else grants anything.
	/// </summary>
	public class BALicenseManager
	{
		private static BALicenseManager StaticInstance;
		private static readonly object staticLock = new object();

		/// <summary>
		/// The product suite this build belongs to. The build names no suite, so it is the empty
		/// suite: only codes issued for it count.
		/// </summary>
		public static readonly ProductSuite CurrentBAProductSuite = new ProductSuite();

		private BALicenseManager()
		{
		}

		public static BALicenseManager GetInstance()
		{
			lock (staticLock)
			{
				if (StaticInstance == null)
				{
					StaticInstance = new BALicenseManager();
				}
				return StaticInstance;
			}
		}

		private static ILicenseCode UsableTrialCode(BACapabilities capability)
		{
			ILicenseCode trial = TrialManager.GetInstance().TrialActivationCode;
			return trial != null && !trial.IsExpired && trial.HasCapability(CurrentBAProductSuite, (uint)capability) ? trial : null;
		}

		public bool HasCapability(bool allowTrial, BACapabilities capability)
		{
			if (ActivationManager.GetInstance().HasCapability(CurrentBAProductSuite, (uint)capability))
			{
				return true;
			}
			return allowTrial && UsableTrialCode(capability) != null;
		}

		/// <summary>
		/// The licence granting the capability is about to expire.
		/// </summary>
		public bool IsWarningPeriod(BACapabilities capability)
		{
			if (ActivationManager.GetInstance().HasCapability(CurrentBAProductSuite, (uint)capability))
			{
				return ActivationManager.GetInstance().IsWarningPeriod(CurrentBAProductSuite, (uint)capability);
			}
			ILicenseCode trial = UsableTrialCode(capability);
			return trial != null && trial.IsWarningPeriod;
		}

		/// <summary>
		/// The subscription (the MSP product) is about to expire.
		/// </summary>
		public bool IsWarningPeriodForSubscription()
		{
			foreach (Product product in ProductManager.GetInstance().Products)
			{
				if (product.IsMSP && product.Status == ProductStatus.InWarningPeriod)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the licence state again, so what is shown next (the edition among it) follows it.
		/// </summary>
		public void CheckEdition()
		{
			ActivationManager.GetInstance().Reload();
			TrialManager.GetInstance().LoadSettings();
		}

		/// <summary>
		/// Which capabilities the alternate edition allows comes with its licence; with none held
		/// here, it allows none.
		/// </summary>
		public bool EditionCapabilitiesAllowed(BACapabilities capability)
		{
			return HasCapability(false, capability);
		}

		/// <summary>
		/// The installation's products and the state of each, as the web services are told them.
		/// </summary>
		public static string GetLicenseDescription()
		{
			return string.Join(";", Array.ConvertAll(ProductManager.GetInstance().Products, p => p.ProductType + ":" + p.Status));
		}

		public bool IsCurrentProductSuite(Product product)
		{
			return product.ProductType.GetProductSuite().Contains(CurrentBAProductSuite);
		}

		/// <summary>
		/// The licence server has not confirmed the MSP installation at its last check.
		/// </summary>
		public bool IsMSPVerificationFailed()
		{
			return !MSPHelper.GetInfo().LastCheckSuccessful;
		}
	}
}
