using WelmeVio.Activities;
using System;

namespace WelmeVio.Diagnostics
{
   /// <summary>
   /// Holds progress information for capture symptoms activity updates.
   /// </summary>
   public class ContactSupportProgressEventArgs : EventArgs
   {
      public ContactSupportProgressEventArgs(ContactSupportProgress progress)
      {
         this.Progress = progress;
      }

      public ContactSupportProgress Progress { get; private set; }
   }

   public class ContactSupportProgress
   {
      /// <summary>
      /// Starts at 0 percent, Unknown status and an empty, not null, error text.
      /// </summary>
      public ContactSupportProgress()
      {
         this.Percent = 0.0;
         this.Status = ActivityStatus.Unknown;
         this.LastError = "";
      }

      /// <summary>
      /// Progress percentage.
      /// </summary>
      /// <value>
      /// The progress percentage.
      /// </value>
      public double Percent { get; set; }

      /// <summary>
      /// Activity status.
      /// </summary>
      /// <value>
      /// The activity status.
      /// </value>
      public ActivityStatus Status { get; set; }

      /// <summary>
      /// Returns the last encountered error, if any.
      /// </summary>
      /// <value>
      /// The last error.
      /// </value>
      public string LastError { get; set; }

      /// <summary>
      /// Only Executing counts; any other status is not in progress.
      /// </summary>
      public bool InProgress => ActivityStatus.Executing == this.Status;
   }

   public class DiagnosticsSenderContainer : INeedContactSupportBeSetup
   {
      private ICanContactSupport sender;

      /// <summary>
      /// The explicit static constructor keeps the type from being initialized early, so the
      /// singleton is created on the first read of Instance.
      /// </summary>
      private class Nested
      {
         static Nested() { }

         internal static readonly DiagnosticsSenderContainer instance = new DiagnosticsSenderContainer();
      }

      private DiagnosticsSenderContainer() { }

      public static DiagnosticsSenderContainer Instance => Nested.instance;

      public ICanContactSupport DiagnosticsSender
      {
         get
         {
            // Reading before a sender is assigned throws instead of returning null; assigning null
            // makes later reads throw as well.
            if (this.sender == null)
               throw new NullReferenceException(string.Format("{0} is not initialized properly.", nameof(DiagnosticsSenderContainer)));
            return this.sender;
         }
         set
         {
            this.sender = value;
         }
      }
   }
}
