using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Software;
using WelmeVio.Custom;
using WelmeVio.Licensing.Helpers;
using WelmeVio.Settings;

namespace WelmeVio.Licensing
{
	/// <summary>
	/// Contains the set of <see cref="Product" /> s that have either been activated or deactivated on the machine.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.SingleOnly)]
	public class ProductManager : SettingsBase
	{
		/// <summary>
		/// Lazily created by GetInstance; every caller shares this one object, and the constructor
		/// loads and upgrades settings on first use.
		/// </summary>
		[NonSetting]
		private static ProductManager StaticInstance;

		/// <summary>
		/// Runtime index from key to Product, rebuilt from keysAndProducts by Init; SaveSettings
		/// flattens it back before each save.
		/// </summary>
		[NonSetting]
		private Hashtable keysTable;

		/// <summary>
		/// The primary/default ProductKey. This is like the 'Default' printer.
		/// It is the product used by default when no particular product is needed.
		/// </summary>
		[Setting]
		private string primaryKey;

		/// <summary>
		/// The data stored on disk.
		/// </summary>
		[Setting]
		private KeyAndValue[] keysAndProducts;

		/// <summary>
		/// Copy of the primary product key, kept even when the primary key is cleared.
		/// </summary>
		[EncryptedHiddenSetting]
		private string uniqueKey;

		/// <summary>
		/// indicates until what time the upgrade protection applies
		/// </summary>
		[EncryptedSetting]
		private string upgradeProtectionExpiry;

		/// <summary>
		/// Raising this number makes HandleSettingsUpgrade run its matching step for older stored
		/// data.
		/// </summary>
		public override int CurrentSettingsVersion
		{
			get { return 5; }
		}

		protected override bool SaveOnSettingsUpgrade
		{
			get { return true; }
		}

		protected override bool HandleSettingsUpgrade()
		{
			base.HandleSettingsUpgrade();
			// Each step checks the stored version on its own, so data several versions behind gets
			// every step it missed, in order.
			if (settingsVersion < 1)
			{
				// We need to make sure that the uniqueKey is set for existing users.
				// The current key is stored in the primary key. So we can
				// simply copy it into uniqueKey!
				if (!string.IsNullOrEmpty(PrimaryProductKey))
				{
					uniqueKey = PrimaryProductKey;
				}
			}
			if (settingsVersion < 2)
			{
				// Stored as the ToBinary value in text so UpgradeProtectionExpiry can parse it
				// back; MinValue means no upgrade protection yet.
				upgradeProtectionExpiry = DateTime.MinValue.ToBinary().ToString();
			}
			if (settingsVersion < 4)
			{
				// Initialize TR fields for CustomBuild
				CustomBuild.InitializeTamperResistance();
			}
			if (settingsVersion < 5)
			{
				// Initialize TR fields for Software
				Software.Software.InitializeTamperResistance();
			}
			return true;
		}


		/// <summary>
		/// Returns true if any single product changed during its own upgrade check.
		/// </summary>
		protected override bool HandleChildSettingsUpgrades()
		{
			bool result = false;
			foreach (Product mkey in Products)
			{
				if (mkey.CheckSettingsUpgrade())
					result = true;
			}
			return result;
		}

		public static bool BuildSupportsAttributedTrial
		{
			get { return CustomBuild.Instance.IsEndUserBuild; }
		}

		public string PrimaryProductKey
		{
			get { return primaryKey; }
			// Setting this also overwrites uniqueKey and saves at once.
			set
			{
				SetPrimaryProductKey(value);
				SaveSettings();
			}
		}

		public string UniqueKey
		{
			get { return uniqueKey; }
		}

		public Product[] Products
		{
			get
			{
				if (keysTable == null)
					return new Product[0];
				// Returns a snapshot copy, so callers can iterate while the table changes.
				return (Product[])(new ArrayList(keysTable.Values).ToArray(typeof(Product)));
			}
		}

        public Product PrimaryProduct
        {
            get
            {
                if (string.IsNullOrEmpty(PrimaryProductKey)) return null;

                // Products stored under a product type code rather than their own key are found by
                // the scan below.
                var lookup = this[PrimaryProductKey];
                if (lookup != null) return lookup;

                // the primary key may not be a key of the collection,
                // so look for a product with that product key
                var key = PrimaryProductKey;
                foreach (var product in Products)
                    if (product.ProductKey == key) return product;

                return null;
            }
        }
		public Product this[string productKey]
		{
			get
			{
				// Hashtable gives null for a missing key, so unknown keys return null rather than
				// throwing.
				return keysTable[productKey] as Product;
			}
			set
			{
				Add(productKey, value);
			}
		}

		public DateTime UpgradeProtectionExpiry
		{
			get
			{
				DateTime expiry = DateTime.MinValue;
				try
				{
					if (!string.IsNullOrWhiteSpace(upgradeProtectionExpiry))
					{
						long expiryLong;
						// A value that does not parse, or an empty one, leaves the expiry at
						// MinValue.
						if (long.TryParse(upgradeProtectionExpiry, out expiryLong))
						{
							expiry = DateTime.FromBinary(expiryLong);
						}
					}
				}
				catch
				{
					expiry = DateTime.MinValue;
				}
				return expiry;
			}
			set
			{
				// Saves at once, so every assignment writes the settings.
				upgradeProtectionExpiry = value.ToBinary().ToString();
				SaveSettings();
			}
		}
		/// <summary>
		/// object constructor
		/// </summary>
		/// <remarks>
		/// it is protected because we want users to use GetInstance() to get our singleton!
		/// </remarks>
		protected ProductManager()
		{
			LoadSettings();
			CheckSettingsUpgrade();
			Init();
			// A MinValue validity date is taken as settings never saved before, so the tamper
			// resistance fields are set up and saved straight away.
			if (SettingsValidityDate == DateTime.MinValue)
			{
				CustomBuild.InitializeTamperResistance();
				Software.Software.InitializeTamperResistance();
				SaveSettings();
			}
		}

		public ProductManager(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Serialization does not run the constructor, so the key table must be rebuilt here.
		/// </summary>
		public override void OnDeserialization(object sender)
		{
			// we need to lazy initalize the keysTable.. not much we can do for that
			// currently since we are utilizing the default deserializer
			base.OnDeserialization(sender);
			Init();
		}
		private void Init()
		{
			if (keysAndProducts == null)
				keysAndProducts = new KeyAndValue[] { };

			var internalKeysTable = new Hashtable();
			// Synchronized wrapper so table reads and writes are guarded across threads.
			keysTable = Hashtable.Synchronized(internalKeysTable);
			foreach (KeyAndValue kv in keysAndProducts)
			{
				var product = kv.Value as Product;
				// BAProduct entries are turned into plain Product objects keyed by their own
				// ProductKey; ones with no key are dropped.
				if (product != null && product.GetType().Name == "BAProduct")
				{
					// Need to remove any instances of the BAProduct class
					if (!string.IsNullOrEmpty(product.ProductKey))
						keysTable[product.ProductKey] = new Product(product.ProductKey, product.ProductType, product.ProductDescription, product.AnniversaryDate);
				}
				else
				{
					var key = kv.Key;
					// Entries with an empty key are skipped, so they vanish at the next save.
					if (!string.IsNullOrEmpty(key))
						keysTable[key] = product;
				}
			}
		}

		/// <summary>
		/// Gets the one object instance and instantiates it if is needed.
		/// </summary>
		public static ProductManager GetInstance()
		{
			// Not locked, so two threads arriving at once could each build an instance.
			if (StaticInstance == null)
			{
				StaticInstance = new ProductManager();
			}

			return StaticInstance;
		}

		/// <summary>
		/// Adds a product to the ProductManager.
		/// </summary>
		/// <param name="productKey">The product key used for the product or blank if the key is unknown.</param>
		/// <param name="product">The product to add.</param>
		public void Add(string productKey, Product product)
		{
			// Replaces any product already stored under the same key and saves at once.
			keysTable[productKey] = product;
			SaveSettings();
		}

		/// <summary>
		/// Removes a product from the ProductManager.
		/// </summary>
		/// <param name="productKey">The product to remove.</param>
		public void Remove(string productKey)
		{
			if (keysTable.ContainsKey(productKey))
			{
				keysTable.Remove(productKey);
				SaveSettings();
			}
		}


		/// <summary>
		/// Tries to activate the product key specified and a 
		/// product of the desired type on the machine. If a
		/// product of the same type already exists, this 
		/// product key will be used instead. If a product
		/// already exists with the same product key then
		/// the new product type will be applied to the previously
		/// saved product. So Trial products can be upgraded. 
		/// </summary>
		/// <param name="productKey">The key used to activate the product.</param>
		/// <param name="productType">The product type of the key specified.</param>
		/// <param name="productDescription">The user-friendly name to use for the product.</param>
		/// <returns>True if the product was newly activated, false if it had already been activated</returns>
		/// <remarks>
		/// This method cannot determine whether the product key is valid for this product type - that
		/// must be determined by a successful server connection.
		/// </remarks>
		public bool Activate(string productKey, ProductType productType, string productDescription)
		{
			return Activate(productKey, productType, productDescription, DateTime.MinValue);
		}

		public bool Activate(string productKey, ProductType productType, string productDescription, DateTime anniversaryDate)
		{
			// Lookup order: exact key, then product type code, then a scan by ProductKey; a new
			// Product is added only when all three miss.
			var product = this[productKey];
			if (product == null)
			{
				// try to find a match at the productType level
				product = this[productType.ProductTypeCode];
				if (product == null)
				{
					// look for a product with a matching product key in the collection of products:
					foreach (Product p in Products)
					{
						if (p.ProductKey == productKey)
						{
							product = p;
							break;
						}
					}

					if (product == null)
					{
						Add(productKey, new Product(productKey, productType, productDescription, anniversaryDate));
						product = this[productKey];
					}
				}
			}

			bool firstTimeActivated;
			// The found product takes the new type and description, so a trial can move up to a
			// paid type.
			product.Activate(productType, productDescription, out firstTimeActivated);

			SaveSettings();
			return firstTimeActivated;
		}

		/// <summary>
		/// Deactivates a product on the machine. This deactivation
		/// does not need to be confirmed on the server.
		/// </summary>
		/// <param name="productKey">The key to deactivate.</param>
		public void Deactivate(string productKey)
		{
			Product product = this[productKey];
			if (product == null)
				throw new ArgumentException(string.Format("Unknown product for deactivate: '{0}'", productKey));
			product.Deactivate();

			// Only primaryKey is cleared; uniqueKey keeps the old value.
			if (product.ProductKey == primaryKey)
				primaryKey = null;

			SaveSettings();
		}


		/// <summary>
		/// Gets the set of products that are in their warning period.
		/// </summary>
		/// <returns>The products in their warning period or an empty array if there are none.</returns>
		public Product[] GetProductsInWarningPeriod()
		{
			return GetProductsByStatus(ProductStatus.InWarningPeriod);
		}

		public void LoadSettings()
		{
			base.LoadSettings();
		}

		/// <summary>
		/// Hashes the keys as last saved in keysAndProducts, not the live table, so changes not yet
		/// saved are left out.
		/// </summary>
		public string[] GetProductKeyHashes()
		{
			var keys = keysAndProducts.Select(c => c.Key).ToList();
			var hashes = new List<string>();
			foreach (var key in keys)
			{
				hashes.Add(MiniHash.GetHash(key));
			}
			return hashes.ToArray();
		}

		public string GetPrimaryProductKeyHash()
		{
			var primaryProductKey = PrimaryProductKey;
			if (!string.IsNullOrEmpty(primaryProductKey))
				return MiniHash.GetHash(primaryProductKey);
			return string.Empty;
		}

		private void SetPrimaryProductKey(string key)
		{
			primaryKey = key;
			uniqueKey = key;
		}

		private Product[] GetProductsByStatus(ProductStatus status)
		{
			ArrayList productsInWarning = new ArrayList();
			// Reads the shared instance rather than this one.
			foreach (Product product in GetInstance().Products)
			{
				if (product.Status == status)
					productsInWarning.Add(product);
			}
			return (Product[])productsInWarning.ToArray(typeof(Product));
		}


		public void SaveSettings()
		{
			// get the hashtable entries out as an array:
			ArrayList newArray = new ArrayList();
			// Copied first so enumeration does not fail if another thread changes the table.
			ArrayList copy = new ArrayList(keysTable);
			foreach (DictionaryEntry ok in copy)
			{
				// Non-string keys become null here, and Init drops them on the next load.
				newArray.Add(new KeyAndValue(ok.Key as string, ok.Value));
			}

			keysAndProducts = (KeyAndValue[])newArray.ToArray(typeof(KeyAndValue));
			base.SaveSettings();
		}
	}
}
