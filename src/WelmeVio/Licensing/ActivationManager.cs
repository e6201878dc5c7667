using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Licensing.Helpers;

namespace WelmeVio.Licensing
{
	/// <summary>
	/// A store of product codes against public product keys
	/// </summary>
	[Serializable]
    [ClassSetting(ClassSectionType.SingleOnly)]
	public class ActivationManager : SettingsBase
	{
		#region Fields
		[NonSetting]
		private static ActivationManager StaticInstance;
		[NonSetting]
		private Hashtable codesTable;
		[Setting]
		private KeyAndValue[] keysAndCodes;
		#endregion

		#region Constructors
		/// <summary>
		/// Singleton...use GetInstance
		/// </summary>
		private ActivationManager()   
		{
		    // A failed load is logged and the constructor goes on, so Init still runs and the
		    // instance starts with an empty table.
		    try
		    {
		        LoadSettings();
		    }
		    catch (Exception exception)
		    {
		        EventLog.LogUnhandledException("Licensing", "100", exception);
		    }
		    Init();
		}

		/// <summary>
		/// Standard serialization constructor
		/// </summary>
		public ActivationManager(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion
		#region Overrides
		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			Init();
		}
		#endregion

		/// <summary>
		/// Rebuilds codesTable from keysAndCodes; it must run after every load or deserialization,
		/// because only keysAndCodes is a setting and codesTable is not saved.
		/// </summary>
		private void Init()
		{
			if (keysAndCodes == null)
                keysAndCodes = new KeyAndValue[0];

			Hashtable tempCodesTable = new Hashtable();
			codesTable = Hashtable.Synchronized(tempCodesTable);
			// Hashtable.Add throws on a duplicate key, so the saved array must hold each product
			// key once; RefreshSetting keeps that true.
			foreach (KeyAndValue keyValue in keysAndCodes)
                codesTable.Add(keyValue.Key, keyValue.Value);
		}

		#region Public Member Methods
		public static ActivationManager GetInstance()
		{
			// Lazy creation with no lock; two threads calling this at the same time could each
			// build an instance.
			if (StaticInstance == null)
				StaticInstance = new ActivationManager();

			return StaticInstance;
		}

		/// <summary>
		/// Gets or sets the ProductCode for a specified public ProductKey.
		/// If there is no value the return value will be null.
		/// If you set a value that does not exist in the ProductKey table, 
		/// it will be added to the table.
		/// </summary>
		/// <param name="productKey"></param>
		/// <returns></returns>
		public ActivationCode this[string productKey]
		{
			get
			{
                if (productKey == null)
                    return null;

                return codesTable[productKey] as ActivationCode;
			}
            set
            {
                // The getter returns null for a null key, but the setter rejects it, since the
                // table cannot hold a null key.
                if (productKey == null)
                    throw new ArgumentException("ProductKey cannot be null", "productKey");

                Add(productKey, value);
            }
		}

		public void Add(string productKey, ActivationCode value)
		{
			if (codesTable.ContainsKey(productKey))
				codesTable[productKey] = value;
			else
				codesTable.Add(productKey, value);

			RefreshSetting();
		}

		public void Remove(string productKey)
		{
			if (codesTable.ContainsKey(productKey))
			{
				codesTable.Remove(productKey);

				RefreshSetting();
			}
		}

        /// <summary>
        /// Gets the hashes of the product keys whose codes are not expired.
        /// </summary>
        public string[] GetProductKeyHashes()
        {
            List<string> hashes = new List<string>();
            // This reads the saved array, not codesTable, so it reflects the state as of the last
            // RefreshSetting or load.
            foreach (KeyAndValue keyValue in keysAndCodes)
            {
                if (keyValue.Value is ActivationCode)
                {
                    ActivationCode code = keyValue.Value as ActivationCode;
                    if (!code.IsExpired)
                        hashes.Add(MiniHash.GetHash(keyValue.Key));
                }
            }

            return hashes.ToArray();
        }
		public void Clear()
		{
			codesTable.Clear();
			RefreshSetting();
		}
		#endregion

		#region Public Properties (activation tests)
		/// <summary>
		/// Whether any product code is unexpired
		/// </summary>
		public bool IsActivated
		{
			get
			{
				return codesTable.Values.OfType<ActivationCode>().Where(code => code != null && !code.IsExpired).Any();
			}
		}

        /// <summary>
        /// Whether any unexpired ActivationCode has a specific capability for a certain suite.
        /// </summary>
        /// <param name="productSuite"></param>
        /// <param name="capability"></param>
        /// <returns></returns>
        public bool HasCapability(ProductSuite productSuite, uint capability)
        {
            foreach (ActivationCode code in codesTable.Values)
            {
                if (code != null && !code.IsExpired && code.HasCapability(productSuite, capability))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when every unexpired code granting this capability is in its warning period; a
        /// single code outside it makes the answer false.
        /// </summary>
        public bool IsWarningPeriod(ProductSuite productSuite, uint capability)
        {
            // No unexpired code has the capability, so there is nothing to warn about.
            if (!HasCapability(productSuite, capability))
                return false;

            bool found = false;
            foreach (ActivationCode code in codesTable.Values)
            {
                if (code != null && !code.IsExpired && code.HasCapability(productSuite, capability))
                {
                    if (!code.IsWarningPeriod)
                        return false;

                    found = true;
                }
            }

            return found;
        }

		/// <summary>
		/// Whether a specified public ProductKey is expired
		/// </summary>
		/// <param name="productKey">a public key</param>
		/// <returns></returns>
		public bool IsExpired(string productKey)
		{
			ActivationCode code = this[productKey];
			if (code == null)
				return true;
			
			return code.IsExpired; 
		}
        /// <summary>
        /// Whether a specified public ProductKey is in its warning period
        /// </summary>
        /// <param name="productKey">a public key</param>
        /// <returns></returns>
        public bool IsWarningPeriod(string productKey)
        {
            // A missing code counts as in the warning period, just as IsExpired counts it as
            // expired.
            ActivationCode code = this[productKey];
            if (code == null)
                return true;

            return code.IsWarningPeriod;
        }

		public DateTime ExpirationDate(string productKey)
		{
			
			ActivationCode code = this[productKey];
			// DateTime.MinValue marks a key with no code; TimeRemaining checks for it.
			if (code == null)
				return DateTime.MinValue;

			return code.ExpirationDateTime;
		}

		public TimeSpan TimeRemaining(string productKey)
		{
			DateTime expirationDate = ExpirationDate(productKey);
			// TimeSpan.MinValue tells callers the key has no code, as opposed to a code whose time
			// is used up.
			if (expirationDate == DateTime.MinValue)
				return TimeSpan.MinValue;

			return DateTimeEx.SafeSubtract(expirationDate, DateTimeEx.Now);
		}
		#endregion

		#region Public Settings Methods
		public void LoadSettings() { base.LoadSettings(); }

        /// <summary>
        /// LoadSettings replaces keysAndCodes, so Init must follow to rebuild codesTable from it.
        /// </summary>
        public void Reload()
        {
            LoadSettings();
            Init();
        }
		#endregion Public Methods (settings)

		#region Private Methods (helpers)
		/// <summary>
		/// Rebuilds the keysAndCodes array from codesTable and saves it, so the persisted settings
		/// always match the in-memory table after Add, Remove or Clear.
		/// </summary>
		private void RefreshSetting()
		{
			ArrayList array = new ArrayList();
			// Copies the table into an ArrayList first so the enumeration runs over a snapshot
			// rather than the live synchronized table.
			foreach (DictionaryEntry code in new ArrayList(codesTable))
                array.Add(new KeyAndValue(code.Key as string, code.Value));

			keysAndCodes = (KeyAndValue[])array.ToArray(typeof(KeyAndValue));
			SaveSettings();
		}
		#endregion
	}
}
