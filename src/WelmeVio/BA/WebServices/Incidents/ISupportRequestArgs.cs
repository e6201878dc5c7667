/*
 * Read-only fields of a support request, with a diagnostics flag and multi-request id and count.
 */
namespace WelmeVio.BA.WebServices.Incidents {
	public interface ISupportRequestArgs {
	    string Subject { get; }
		string EmailAddress { get; }
		string Content { get; }
		bool IncludeDiagnostics { get; }
        string MultiRequestID { get; }
        int MultiReportCount { get; }
    }
}
