using System;
using System.IO;
using System.Threading;
using WelmeVio.Activities;
using WelmeVio.Functional;
using WelmeVio.PrineRex.Diagnostics;
using WelmeVio.BA.WebServices.Api;

namespace WelmeVio.BA.WebServices
{
    /// <summary>
    /// Sends the web services' support requests (ContactSupportService) the program's way: the
    /// diagnostics are compiled where asked for and the request posted (WelmeVio.PrineRex.Diagnostics.Diagnostics.CompileAndSendDiagnostics),
    /// one request at a time.
    /// </summary>
    public class DiagnosticsContactSupportSender : IContactSupportSender
    {
        int busy;

        public ProgressState ProgressState { get { return WelmeVio.PrineRex.Diagnostics.Diagnostics.progressState; } }

        public ContactSupportStatus Status { get; private set; }

        public DateTime? LastSupportRequestDateTime { get; private set; }

        /// <summary>
        /// The name of the diagnostics file the last sent request carried; null when it carried none.
        /// </summary>
        public string LastSupportRequestID { get; private set; }

        /// <summary>
        /// Puts false to proceed when a request is already being sent; else puts true and sends this one.
        /// </summary>
        public bool ContactSupport(ContactSupport dto, MVar<bool> proceed)
        {
            if (Interlocked.CompareExchange(ref busy, 1, 0) != 0)
            {
                proceed.Put(false);
                return false;
            }
            try
            {
                Status = ContactSupportStatus.InProgress;
                ProgressState.Cancelled = false;
                proceed.Put(true);
                bool sent = WelmeVio.PrineRex.Diagnostics.Diagnostics.CompileAndSendDiagnostics(new SendInfoArguments(dto.Subject, dto.Message, dto.EmailAddress, SendInfoFeedbackCategory.NoCategoryFeedback, dto.SendDiagnostics));
                Status = ProgressState.Cancelled ? ContactSupportStatus.Cancelled : sent ? ContactSupportStatus.Succeeded : ContactSupportStatus.Failed;
                if (sent)
                {
                    LastSupportRequestDateTime = DateTimeEx.UtcNow;
                    LastSupportRequestID = dto.SendDiagnostics ? Path.GetFileName(WelmeVio.PrineRex.Diagnostics.Diagnostics.DiagnosticFilePath) : null;
                }
                return sent;
            }
            catch (Exception e)
            {
                WelmeVio.Logging.EventLog.LogError(WelmeVio.Logging.ErrorLevel.Minor, "ContactSupport", string.Empty, "Sending the support request failed", e);
                Status = ContactSupportStatus.Failed;
                return false;
            }
            finally
            {
                busy = 0;
            }
        }
    }
}
