namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// The status of the current operation: its text and how far it is (Progress of Total; Total
    /// 0 when the length is not known).
    /// </summary>
    public class UGStatusInfo
    {
        public string Text;
        public long Progress;
        public long Total;

        public UGStatusInfo(string text, long progress = 0, long total = 0)
        {
            Text = text;
            Progress = progress;
            Total = total;
        }
    }

    /// <summary>
    /// A status with a second line: what the operation is at now (e.g. the folder being saved).
    /// </summary>
    public class UGStatusInfoEx : UGStatusInfo
    {
        public string Details;

        public UGStatusInfoEx(string text, string details, long progress = 0, long total = 0)
            : base(text, progress, total)
        {
            Details = details;
        }
    }
}
