/*
 * Progress steps a detector run reports: start and finish pairs for each phase, plus a
 * timer-driven Periodic tick.
 */
namespace WelmeVio.Ransomware.Common.Enums
{
    public enum RansomwareDetectorAction
    {
        TraversePathSet,
        TraversePathSetComplete,
        StartRuleGroup,
        FinishRuleGroup,
        StartRule,
        FinishRule,
        SaveResultsFile,
        SaveResultsFileComplete,
        Periodic
    }
}
