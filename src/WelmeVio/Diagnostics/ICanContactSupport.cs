using System;

namespace WelmeVio.Diagnostics
{
   /// <summary>
   /// What a user fills in to send a support request.
   /// </summary>
   public interface IContactSupportDetails
   {
      string Email { get; }
      string Subject { get; }
      string Message { get; }
      bool IncludeDiagnostics { get; }
   }

   /// <summary>
   /// Sends a support request, with the diagnostics when asked, one at a time, and reports its
   /// progress.
   /// </summary>
   public interface ICanContactSupport
   {
      ContactSupportProgress Progress { get; }

      event EventHandler<ContactSupportProgressEventArgs> ProgressUpdated;

      void ContactSupport(IContactSupportDetails details);

      /// <summary>Stops the request being sent; false when there is none to stop.</summary>
      bool Cancel();
   }

   /// <summary>
   /// Holds the sender that support requests go through, set up by the program.
   /// </summary>
   public interface INeedContactSupportBeSetup
   {
      ICanContactSupport DiagnosticsSender { get; set; }
   }
}
