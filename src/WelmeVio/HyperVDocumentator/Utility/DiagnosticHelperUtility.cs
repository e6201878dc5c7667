using System.Diagnostics;

namespace WelmeVio.HyperVDocumentator.Utility
{
    /// <summary>
    /// Writes the documentor's progress lines to the trace listeners.
    /// </summary>
    public static class DiagnosticHelperUtility
    {
        public static void WriteTraceLine(string message)
        {
            Trace.WriteLine("[HyperVDocumentor] " + message);
        }
    }
}
