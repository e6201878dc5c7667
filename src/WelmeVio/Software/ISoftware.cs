/*
 * Describes one product build: its display names and product ID, flags telling which build it is,
 * and the registry key paths and pipe names it uses. Software implements it and returns the active
 * build through Instance.
 */
namespace WelmeVio.Software
{
    public interface ISoftware
    {
        string BaseProductName { get; }
        string ProductName { get; }
        string ProductID { get; }
        string Edition { get; set; }
        string GetWindowTitle(string subtitle);
        string ApplicationName { get; set; }

        bool IsBA { get; }
        bool IsDesktop { get; }
        bool IsMultiSite { get; }
        bool IsKamino { get; }
        bool IsWFH { get; }
        bool AutoSubmitDiagnostics { get; }

        string BaseRoot { get; }
        string BaseKey { get; }
        string BaseKeyBeta { get; }
        string BaseKeyWow6432Node { get; }
        string BaseKeyBetaWow6432Node { get; }

        string PipeNameCoreService { get; }
        string PipeNameBAService { get; }
    }
}
