using System;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// Holds all attributes of an X509 certificate.
	/// </summary>
	[Serializable]
	public class Certificate: WelmeVio.WebServices.Api.Certificate
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Certificate" /> class.
		/// </summary>
		public Certificate()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Certificate" /> class.
		/// </summary>
		/// <param name="cert">Constructs from given base cert</param>
        public Certificate(WelmeVio.WebServices.Api.Certificate cert)
        {
            // Each field is copied one by one from the base certificate into the derived type, so
            // it can be used where this namespace's Certificate is expected.
            this.Thumbprint = cert.Thumbprint;
            this.DisplayName = cert.DisplayName;
            this.SimpleName = cert.SimpleName;
            this.Issuer = cert.Issuer;
            this.NotBefore  = cert.NotBefore;
            this.NotAfter = cert.NotAfter;
            this.X509Certificate = cert.X509Certificate;
        }
	}
}
