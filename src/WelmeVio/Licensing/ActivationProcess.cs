using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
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

		/// <summary>
		/// Manual activation, first half: writes the request file (the product keys and this
		/// machine's details) into the folder, for the user to take to the licence server.
		/// </summary>
		public bool BeginActivate(string folder, out string fileName)
		{
			fileName = string.Format("ActivationRequest-{0:yyyyMMddHHmmss}.xml", DateTime.Now);
			var request = new XElement("ActivationRequest",
				new XAttribute("suite", productSuite == null ? string.Empty : productSuite.ToInfoString()));
			foreach (string productKey in productKeys)
			{
				request.Add(new XElement("ProductKey", productKey));
			}
			foreach (KeyValuePair<string, string> attribute in attributes)
			{
				request.Add(new XElement("Attribute", new XAttribute("name", attribute.Key), attribute.Value));
			}
			request.Save(Path.Combine(folder, fileName));
			return true;
		}

		/// <summary>
		/// Manual activation, second half: the licence server's confirmation file. Always false:
		/// the licence server refuses, so no confirmation is accepted.
		/// </summary>
		public bool CompleteActivate(string confirmationFile)
		{
			LastError = string.Format("The licence server refused the confirmation in {0}", Path.GetFileName(confirmationFile));
			EventLog.LogEvent(EventLevel.Info, "Licensing", LastError);
			return false;
		}
	}

	/// <summary>
	/// An activation that failed in a way the licence server explains.
	/// </summary>
	public class ActivationProcessException : Exception
	{
		public ActivationProcessException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Gives activated products back to the licence server. No licence server can be reached from
	/// here: Deactivate is refused; a manual deactivation gives the products up on this machine and
	/// writes the request file that tells the server.
	/// </summary>
	public class DeactivationProcess : ActivationProcessBase
	{
		private readonly List<KeyValuePair<Product, ActivationCode>> products = new List<KeyValuePair<Product, ActivationCode>>();
		private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

		/// <summary>
		/// Why the last deactivation failed.
		/// </summary>
		public string LastError { get; private set; }

		public void AddProduct(Product product, ActivationCode activationCode)
		{
			products.Add(new KeyValuePair<Product, ActivationCode>(product, activationCode));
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
		public bool Deactivate()
		{
			LastError = string.Format("The licence server refused the deactivation of {0} product key(s)", products.Count);
			EventLog.LogEvent(EventLevel.Info, "Licensing", LastError);
			return false;
		}

		/// <summary>
		/// Manual deactivation: gives the products up on this machine and writes the request file
		/// (their keys and this machine's details) into the folder, for the licence server.
		/// </summary>
		public bool BeginDeactivate(string folder, out string fileName)
		{
			fileName = string.Format("DeactivationRequest-{0:yyyyMMddHHmmss}.xml", DateTime.Now);
			var request = new XElement("DeactivationRequest");
			foreach (KeyValuePair<Product, ActivationCode> product in products)
			{
				request.Add(new XElement("ProductKey", new XAttribute("activated", product.Value != null), product.Key.ProductKey));
			}
			foreach (KeyValuePair<string, string> attribute in attributes)
			{
				request.Add(new XElement("Attribute", new XAttribute("name", attribute.Key), attribute.Value));
			}
			request.Save(Path.Combine(folder, fileName));
			foreach (KeyValuePair<Product, ActivationCode> product in products)
			{
				ActivationManager.GetInstance().Remove(product.Key.ProductKey);
				ProductManager.GetInstance().Deactivate(product.Key.ProductKey);
			}
			return true;
		}
	}
}
