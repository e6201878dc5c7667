/*
 * Carries one progress report: the action, its step position, optional detail text and the shared
 * live progress data.
 */
using System;

using WelmeVio.Ransomware.Common.Enums;

namespace WelmeVio.Ransomware.Common.Events
{
    [Serializable]
    public class RansomwareDetectorProgressEventArgs
    {
        public RansomwareDetectorAction Action { get; set; }
        public int StepNumber { get; set; }
        public int StepTotal { get; set; }
        public string ActionInfo { get; set; }

        public RansomwareDetectorProgressData PeriodicProgressData { get; set; }

        public override string ToString()
        {
            // A null ActionInfo adds nothing, while an empty one still yields " []". UtcNow is
            // read at formatting time, not when the event was raised, giving e.g. "[time]
            // StartRule (2/5) [name]".
            var actionInfoStr = this.ActionInfo != null ? $" [{this.ActionInfo}]" : string.Empty;

            return $"[{DateTime.UtcNow}] {this.Action} ({this.StepNumber}/{this.StepTotal}){actionInfoStr}";
        }
    }
}
