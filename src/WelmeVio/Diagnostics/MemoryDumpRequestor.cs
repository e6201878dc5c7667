using WelmeVio.Config;
using WelmeVio.Logging;
using System;
using System.Threading;

namespace WelmeVio.Diagnostics
{
   /// <summary>
   /// Asks a dump tool watching this process for a memory dump: a request is a first-chance
   /// exception whose message holds "CreateDump", thrown and caught at once (procdump -e 1
   /// -f CreateDump writes a dump on it). Once started, it also asks every
   /// MDR_PeriodicMemoryDumpIntervalMinutes minutes when that registry value is above 0.
   /// </summary>
   public class MemoryDumpRequestor : ILogCategory
   {
      public static MemoryDumpRequestor Instance { get; } = new MemoryDumpRequestor();

      private readonly object _lock = new object();
      private Timer _periodicTimer;
      private int _requestCount;

      private MemoryDumpRequestor()
      {
      }

      public string Category { get { return nameof(MemoryDumpRequestor); } }

      private int PeriodicIntervalMinutes
      {
         get { return ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, "MDR_PeriodicMemoryDumpIntervalMinutes", 0); }
      }

      public bool PeriodicMemoryDumpRequestEnabled
      {
         get { return PeriodicIntervalMinutes > 0; }
      }

      /// <summary>
      /// Starts the periodic requests when they are enabled; a second call changes nothing.
      /// </summary>
      public void Start()
      {
         lock (_lock)
         {
            if (_periodicTimer != null || !PeriodicMemoryDumpRequestEnabled)
               return;
            TimeSpan interval = TimeSpan.FromMinutes(PeriodicIntervalMinutes);
            _periodicTimer = new Timer(_ => RequestMemoryDump($"CreateDump-Periodic-{Interlocked.Increment(ref _requestCount)}, please."), null, interval, interval);
            LoggingHelper.LogDebug(this, $"Periodic memory dump requests every {interval.TotalMinutes} minutes");
         }
      }

      public void RequestMemoryDump(string message)
      {
         LoggingHelper.LogDebug(this, $"Memory dump requested: {message}");
         try
         {
            throw new MemoryDumpRequestException(message);
         }
         catch (MemoryDumpRequestException)
         {
            // Thrown only to be seen by the dump tool as a first-chance exception.
         }
      }

      private class MemoryDumpRequestException : Exception
      {
         public MemoryDumpRequestException(string message) : base(message)
         {
         }
      }
   }
}
