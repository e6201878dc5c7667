using System;

namespace WelmeVio.Data.Legacy.Ftp
{
	/// <summary>Event arguments generated when a certificate is received from a remote host.</summary>
	public class CertificateReceivedEventArgs : EventArgs
	{
		private Certificate m_certificate;
		private VerificationFlags m_flags;
		private VerificationStatus m_status;
		private VerificationAction m_action;

		internal CertificateReceivedEventArgs(Certificate certificate, VerificationFlags flags, VerificationStatus status)
				: base()
		{
			if (certificate == null)
				throw new ArgumentNullException("certificate");

			// Only defined status values are accepted, since the default action is derived from
			// the status.
			if (!Enum.IsDefined(typeof(VerificationStatus), status))
				throw new ArgumentException("The verification status is invalid.", "status");

			m_certificate = certificate;
			m_flags = flags;
			m_status = status;
			// The action defaults to Accept only for an Ok status. A handler can override it
			// through Action.
			if (m_status == VerificationStatus.Ok)
				m_action = VerificationAction.Accept;
			else
				m_action = VerificationAction.Reject;
		}
		/// <summary>Gets the certificate sent by the remote host.</summary>
		public Certificate ServerCertificate { get { return m_certificate; } }
		/// <summary>Gets or sets any certificate verification flags set by Mentalis.Security.</summary>
		/// <remarks>
		/// You can indicate the reason the certificate is invalid by setting
		/// the Flag property to any or a combination of VerificationResult
		/// constants. </remarks>
		public VerificationFlags Flags { get { return m_flags; } set { m_flags = value; } }
		/// <summary>Gets the chain status returned by Mentalis.Security.</summary>
		public VerificationStatus Status { get { return m_status; } }
		/// <summary>Gets or sets the action the client should take.</summary>
		public VerificationAction Action
		{
			set
			{
				// Undefined enum values are rejected so the client only acts on known actions.
				if (!Enum.IsDefined(typeof(VerificationAction), value))
					throw new ArgumentException("The verification action is invalid.", "Action");
				m_action = value; 
			}
			get
			{ 
				return m_action;
			}
		}
	}
}
