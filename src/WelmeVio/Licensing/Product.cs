/*
 * Represents one licensed product as a persisted settings object, where the key, type, description
 * and encoded anniversary date are saved and trial state and license codes are recomputed on each
 * read. Status-related properties call RefreshInfo first. RefreshInfo looks up the activation code
 * for the product key in ActivationManager. When that code is missing or expired, it falls back to
 * the TrialManager trial code. Flags such as IsAvailable, CanBeActivated and CanBeDeactivated are
 * derived from Status and IsInTrial, and equality is keyed on the product key.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Licensing
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class Product : SettingsBase
	{
		const string lsUnknown = "<unknown>";
		public const string MBCProductKey = "9223372036854775807";

		//PERSISTED SETTINGS, DO NOT CHANGE TYPES!!
		[Setting]
		protected ProductType productType;
		[Setting]
		private string productKey;
		[Setting]
		protected string productDescription;
		[EncryptedSetting]
		protected string anniversaryDate;

		//NON-PERSISTED SETTINGS
		[NonSetting]
		private bool isInTrial = false;
		[NonSetting]
		private ILicenseCode currentLicenseCode = null;
		[NonSetting]
		private ILicenseCode currentTrialCode = null;

		public override int CurrentSettingsVersion
		{
			get
			{
				return 1;
			}
		}

		protected override bool SaveOnSettingsUpgrade { get { return true; } }

		protected override bool HandleSettingsUpgrade()
		{
			base.HandleSettingsUpgrade();
			// Version-0 settings carry no anniversary date, so the upgrade stores the encoding of
			// DateTime.MinValue, the same value the getter returns when parsing fails.
			if(settingsVersion < 1)
				anniversaryDate = EncodeAnniversaryDate(DateTime.MinValue);
			return true;
		}


		public bool IsInTrial
		{
			get
			{
				RefreshInfo();
				return isInTrial;
			}
		}

		public int NumDaysLeft
		{
			get
			{
				RefreshInfo();
				if(currentLicenseCode!=null) return currentLicenseCode.NumDaysLeft;
				if(currentTrialCode!=null) return currentTrialCode.NumDaysLeft;
				// -1 means RefreshInfo found neither an activation code nor a trial code.
				return -1;
			}
		}

		public ProductStatus Status
		{
			get
			{
				RefreshInfo();
				// Only currentLicenseCode is checked, and it may hold an unexpired trial code, so
				// a running trial reports NoWarning or InWarningPeriod. An expired trial with no
				// activation code sits in currentTrialCode and yields None.
				if(currentLicenseCode==null) return ProductStatus.None;
				if(currentLicenseCode.IsExpired) return ProductStatus.Expired;
				if(currentLicenseCode.IsWarningPeriod) return ProductStatus.InWarningPeriod;
				return ProductStatus.NoWarning;
			}
		}

		/// <summary>
		/// The key, type and anniversary date come from cap; only the description is taken from
		/// other.
		/// </summary>
		public static Product CrossPollinate(Product cap, Product other)
		{
			return new Product(cap.ProductKey, cap.ProductType, other.ProductDescription, cap.AnniversaryDate);
		}

		//here are a bunch of convenience accessors
		public bool IsAvailable
		{
			// Status is masked with the two usable states, so a result above zero means the
			// product is NoWarning or InWarningPeriod.
			get { return (Status & (ProductStatus.NoWarning|ProductStatus.InWarningPeriod)) > 0; }
		}

		public virtual ProductType ProductType
		{
			get { return productType; }
		}

		public string ProductKey
		{
			get { return productKey; }
		}

		public string ProductDescription
		{
			get { return productDescription==null?lsUnknown:productDescription; }
		}

		public bool CanBeActivated
		{
			get { return Status==ProductStatus.Expired || IsInTrial; }
		}

		public bool CanBeDeactivated
		{
			get { if(IsInTrial) return false;
				// A null key is not equal to String.Empty, so it passes this check and the result
				// comes from IsAvailable.
				if(ProductKey==String.Empty) return false;
				return IsAvailable; }
		}

		public bool IsMSP
		{
			get{ return ActivationProcessBase.IsSubscriptionID(ProductKey); }
		}

		public bool IsMBC
		{
			// MBC requires the key to be a subscription ID and also to equal MBCProductKey.
			get{ return IsMSP && string.Equals(ProductKey, MBCProductKey); }
		}

		public DateTime AnniversaryDate
		{
			// The stored text is a DateTime.ToBinary value in decimal. Any parse or conversion
			// failure, including a null string, yields DateTime.MinValue. The setter saves the
			// settings immediately.
			get{ try { return DateTime.FromBinary(Int64.Parse(anniversaryDate)); } catch { return DateTime.MinValue; } }
			set{ anniversaryDate = EncodeAnniversaryDate(value); SaveSettings(); }
		}

		public DateTime ExpiryDateTime
		{
			get{ RefreshInfo();
				if(currentLicenseCode!=null) return currentLicenseCode.ExpirationDateTime;
				if(currentTrialCode!=null) return currentTrialCode.ExpirationDateTime;
				return DateTime.MinValue; }
		}

		ILicenseCode GetMyTrialCode()
		{
			ILicenseCode trialCode = TrialManager.GetInstance().TrialActivationCode;
			if(trialCode==null) return null;
			// A trial code counts for this product only if it grants this product type's suite and
			// capabilities.
			if(!trialCode.HasCapability(productType.GetProductSuite(), productType.Capabilities)) return null;
			return trialCode;
		}

		ILicenseCode GetMyActivationCode()
		{
			return ActivationManager.GetInstance()[productKey];
		}

		private void RefreshInfo()
		{
			isInTrial = false;
			currentLicenseCode = GetMyActivationCode();
			currentTrialCode = null;
			// Cases: a valid activation code is kept with isInTrial false; an expired one plus a
			// valid trial is replaced by the trial with isInTrial true; an expired one with no
			// valid trial is kept with isInTrial false; no activation code and no valid trial
			// gives isInTrial true and currentTrialCode set to the trial code, which may be
			// expired or null.
			if(currentLicenseCode==null || currentLicenseCode.IsExpired)
			{
				//if no activation code and trial code is available and not expired, then use the trial
				ILicenseCode trialCode = GetMyTrialCode();
				if(trialCode!=null && !trialCode.IsExpired)
				{
					isInTrial = true;
					currentLicenseCode = trialCode;
				}
				else
				{//if no active activation amd no trial, then use the latest found
					if(currentLicenseCode==null)
					{
						isInTrial = true;
						currentTrialCode = trialCode;
					}

				}
			}
		}

		static Product()
		{
			// Runs once, before first use of the type, to load the type's static settings.
			StaticSettings.Load(typeof(Product));
		}

		protected Product()
		{
			Init();
		}

		protected Product(Product source) : this(source.ProductKey, source.ProductType, source.ProductDescription, source.AnniversaryDate)
		{
		}

		private static string EncodeAnniversaryDate(DateTime anniversaryDate)
		{
			// ToBinary keeps the DateTime Kind, so the AnniversaryDate getter's FromBinary
			// restores the same value.
			return anniversaryDate.ToBinary().ToString();
		}

		public Product(string productKey, ProductType productType, string productDescription) : this(productKey, productType, productDescription, DateTime.MinValue)
		{
		}

		public Product(string productKey, ProductType productType, string productDescription, DateTime anniversaryDate)
		{
			this.productKey = productKey;
			this.productType = productType;
			this.productDescription = productDescription;
			this.anniversaryDate = EncodeAnniversaryDate(anniversaryDate);
		}

		public string ToInfoString()
		{
			return string.Format("Key: {0}, Type: [{1}], Description: {2}, Anniv Date: {3}", productKey, productType.ToInfoString(), productDescription, AnniversaryDate);
		}

		#region ISerializable Members
		public Product( SerializationInfo info, StreamingContext context ) : base ( info, context )
		{
		}

		public override void OnDeserialization( object sender )
		{
			base.OnDeserialization( sender );
			Init();
		}
		#endregion

		protected void Init()
		{
		}

		public void SetProductKey(string productKey)
		{
			this.productKey = productKey;
		}

		/// <summary>
		/// Internal method is called by the Product Manager when everything's hunky-dory
		/// </summary>
		/// <param name="productType">type of product to activate</param>
		/// <param name="productDescription">product description (previously set)</param>
		/// <param name="activateOccurred">indicates it an actual activate happened or if we did nothing.</param>
		internal void Activate(ProductType productType, string productDescription, out bool activateOccurred)
		{
			// For a trial type, only the key is cleared; the type and description stay as they
			// were, and the caller sees false.
			if(productType.IsATrial)
			{ //This is a TRIAL.  
				//	Clear out the product key
				//	Can't activate a trial, just leave it alone.
				productKey = null;
				activateOccurred = false;
				return;
			}
			this.productType = productType;
			this.productDescription = productDescription;
			activateOccurred = true;
		}

		internal void Deactivate()
		{
		}
		#region Overrides
		public override bool Equals(object obj)
		{
			if(!(obj is Product)) return false;
			Product p = obj as Product;
			// The string comparison is by value. Equal non-null keys make two products equal
			// whatever their types; the type is compared only when both keys are null.
			if(p.productKey != productKey) return false;
			if(productKey != null) return true;
			return productType.Equals(p.productType);
		}

		public override int GetHashCode()
		{
			// Null parts become the literal NULL before the strings are joined and hashed.
			string hashString = (productKey==null?"NULL":productKey) +
								(productType==null?"NULL":productType.ProductTypeCode);
			return hashString.GetHashCode();
		}
		#endregion
	}
}
