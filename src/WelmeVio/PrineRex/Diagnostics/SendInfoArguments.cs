using System;

namespace WelmeVio.PrineRex.Diagnostics
{
	/// <summary>
	/// What one support request carries: the user's subject, message and email address, the
	/// category chosen, and whether the compiled diagnostics go with it.
	/// </summary>
	[Serializable]
	public class SendInfoArguments
	{
		public SendInfoArguments(string subject, string message, string email, Enum category, bool includeDiagnostics)
		{
			Subject = subject;
			Message = message;
			Email = email;
			Category = category;
			IncludeDiagnostics = includeDiagnostics;
		}

		public string Subject { get; private set; }
		public string Message { get; private set; }
		public string Email { get; private set; }
		public Enum Category { get; private set; }
		public bool IncludeDiagnostics { get; private set; }
	}
}
