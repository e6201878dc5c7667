using System;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Event data for a server certificate check. The default Action follows Status, and the
	/// handler may override it.
	/// </summary>
	public class CertificateReceivedEventArgs : EventArgs
	{
		internal CertificateReceivedEventArgs(Certificate certificate, VerificationFlags flags, VerificationStatus status)
		{
			if (certificate == null)
				throw new ArgumentNullException("certificate");
			// Flags is not validated here because it is a flag combination and Enum.IsDefined
			// would reject valid combinations. Status must be a single defined value.
			if (!Enum.IsDefined(typeof(VerificationStatus), status))
				throw new ArgumentException("The verification status is invalid.", "status");

			m_certificate = certificate;
			m_flags = flags;
			m_status = status;

			// Only a successful verification is accepted by default; every other status starts out
			// rejected until a handler sets Action to Accept.
			if (m_status == VerificationStatus.Success)
				m_action = VerificationAction.Accept;
			else
				m_action = VerificationAction.Reject;
		}

		private Certificate m_certificate;
		private VerificationFlags m_flags;
		private VerificationStatus m_status;
		private VerificationAction m_action;

		/// <summary>
		/// Gets the <see cref="Certificate"/> that was sent by the server.
		/// </summary>
		public Certificate ServerCertificate
		{
			get { return m_certificate; }
		}

		/// <summary>
		/// Gets or sets a <see cref="VerificationFlags"/> value that specifies what errors the client should ignore
		/// when verifying the server certificate.
		/// </summary>
		/// <remarks>
		/// Setting this property to <i>VerificationFlags.IgnoreInvalid</i> will cause the client to ignore errors in the certificate.
		/// </remarks>
		public VerificationFlags Flags
		{
			get { return m_flags; }
			set { m_flags = value; }
		}

		/// <summary>
		/// Gets a <see cref="VerificationStatus"/> value that specifies the result of the verification of the certificate.
		/// </summary>
		public VerificationStatus Status
		{
			get { return m_status; }
		}

		/// <summary>
		/// Gets or sets a <see cref="VerificationAction">ServerVerificationAction</see> value that specifies the action the client should take
		/// after receiving a <a href="RTFIndex.html#frhlpfilesWelmeVio.Utils.Security.Certificates.verificationstatustopic">VerificationStatus</a>.
		/// </summary>
		public VerificationAction Action
		{
			get { return m_action; }
			set {
				// Rejects integer values that are not declared members of VerificationAction.
				if (!Enum.IsDefined(typeof(VerificationAction), value))
					throw new ArgumentException("The verification action is invalid.", "Action");

				m_action = value;
			}
		}
	}
}
