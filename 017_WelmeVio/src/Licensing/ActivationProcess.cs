using System;
using System.Collections.Generic;
using WelmeVio.Logging;
using WelmeVio.MSPProxy;

namespace WelmeVio.Licensing
{
	/// <summary>
	/// What every activation shares: telling subscription IDs (MSP tokens) from licence keys.
	/// </summary>
	public abstract class ActivationProcessBase
	{
		/// <summary>
		/// A subscription ID is a number (the MBC product key is one); a licence key is not.
		/// </summary>
		public static bool IsSubscriptionID(string key)
		{
			long id;
			return !string.IsNullOrEmpty(key) && long.TryParse(key, out id) && id > 0;
		}

		/// <summary>
		/// An MSP token is the subscription ID an MSP installation is registered with.
		/// </summary>
		public static bool IsMSPToken(string key)
		{
			return IsSubscriptionID(key);
		}
	}

	public class ActivationProgressEventArgs : EventArgs
	{
		public ActivationProgressEventArgs(string message)
		{
			Message = message;
		}

		public string Message { get; private set; }
	}

	/// <summary>
	/// Activates product keys for a product suite with the licence server. No licence server can
	/// be reached from here: the activation is always refused and no code is stored, so nothing
	/// becomes licensed.
	/// </summary>
	public class ActivationProcess : ActivationProcessBase
	{
		private readonly ProductSuite productSuite;
		private readonly List<string> productKeys = new List<string>();
		private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

		public ActivationProcess(ProductSuite productSuite)
		{
			this.productSuite = productSuite;
		}

		public event EventHandler<ActivationProgressEventArgs> ActivationProgressed;

		public IMSPProxy MSPProxy { get; set; }
		public IMBCProxy MBCProxy { get; set; }

		/// <summary>
		/// Why the last activation failed.
		/// </summary>
		public string LastError { get; private set; }

		public void AddProduct(string productKey)
		{
			productKeys.Add(productKey);
		}

		public void ClearProducts()
		{
			productKeys.Clear();
		}

		/// <summary>
		/// The details of this machine sent with the request.
		/// </summary>
		public void SetAdditionalAttributes()
		{
			attributes["MachineName"] = Environment.MachineName;
			attributes["OSVersion"] = Environment.OSVersion.VersionString;
		}

		/// <summary>
		/// Always false: the licence server refuses.
		/// </summary>
		public bool Activate()
		{
			LastError = string.Format("The licence server refused the activation of {0} product key(s) for suite {1}", productKeys.Count, productSuite == null ? "-" : productSuite.ToInfoString());
			EventHandler<ActivationProgressEventArgs> handler = ActivationProgressed;
			if (handler != null)
			{
				handler(this, new ActivationProgressEventArgs(LastError));
			}
			EventLog.LogEvent(EventLevel.Info, "Licensing", LastError);
			return false;
		}
	}
}
