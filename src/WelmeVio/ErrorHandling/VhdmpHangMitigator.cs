/*
 * Detects whether the virtual-disk driver has logged a hang indicator for a given virtual disk,
 * and keeps the result in registry configuration so later runs can see it. A singleton built in
 * the static constructor reads whether mitigation is enabled and decides once whether the current
 * OS matches a configurable list of susceptible OS identifiers. Callers wrap a disk operation in
 * StartHangDetection, which records the hang flag as true up front and returns a disposable.
 * Disposing it scans the VHDMP operational event log for a matching event within a fifteen-minute
 * window and writes the final flag. ResetVhdmpHangDetection clears the stored flag and event.
 */
using WelmeVio.Config;
using WelmeVio.Diagnostics;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.SupportedApplications;
using WelmeVio.Text;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;

namespace WelmeVio.ErrorHandling
{
   /// <summary>
   /// Provides services to detect, analyze and mitigate the Microsoft vhdmp.sys bug https://support.microsoft.com/en-us/topic/kb5005010-restore-of-virtual-hard-disk-files-that-contain-sparse-file-system-data-lead-to-system-instability-fa881cac-8dc1-4c4b-9fe9-0219be224d64
   /// </summary>
   public class VhdmpHangMitigator
   {
      /// <summary>
      /// The event log that DetectVhdmpHang queries for events naming the virtual disk file.
      /// </summary>
      public const string VhdmpEventLogName = @"Microsoft-Windows-VHDMP-Operational";

      /// <summary>
      /// Marked [LocalizedSetting]; the static constructor passes this type to
      /// LocalizedSettings.Load before creating the instance.
      /// </summary>
      [LocalizedSetting]
      public static string VhdmpHangMessage = "An operating system bug has caused an important disk sub-system to hang, and disk writes could now be failing.\r\n" +
                                              "\r\n" +
                                              "Please restart this computer to restore disk services, and in future perform restores for " +
                                              "this machine’s Data Container backups using a different PrineRex installation.\r\n" +
                                              "Be assured that Data Container backups on this machine are still fully operational.";

      [LocalizedSetting]
      public static string VhdmpHangPreventionMessage = "The restore process was aborted to avoid an operating system bug that can cause an important disk sub-system to hang and disk writes to fail until a reboot.";

      private static VhdmpHangMitigator _instance;

      private bool _useVhdmpHangMitigator;
      private bool _isSusceptibleOS;
      /// <summary>
      /// Null means no value has been read yet, so the getter falls back to the registry.
      /// </summary>
      private bool? _vhdmpHangWasObserved;
      /// <summary>
      /// Kept in memory so LastObservedVhdmpHangEventXml can prefer the live record over the stored
      /// XML.
      /// </summary>
      private EventLogRecord _lastObservedVhdmpHangEvent;

      /// <summary>
      /// LocalizedSettings.Load runs before the instance is constructed. Constructing it evaluates
      /// the OS list once, and IsSusceptibleOS never changes afterwards.
      /// </summary>
      static VhdmpHangMitigator()
      {
         LocalizedSettings.Load(typeof(VhdmpHangMitigator));

         _instance = new VhdmpHangMitigator();
      }

      private VhdmpHangMitigator()
      {
         // Defaults to true when UseVhdmpHangMitigator is not configured.
         _useVhdmpHangMitigator = ConfigHelper.Default.GetPropertyAsBool(string.Empty, "UseVhdmpHangMitigator", true);
         UpdateIsSusceptibleOS();
      }

      public static VhdmpHangMitigator Instance => _instance;

      public bool UseVhdmpMitigator => _useVhdmpHangMitigator;

      public bool IsSusceptibleOS => _isSusceptibleOS;

      /// <summary>
      /// Returns true if any prior hang detection has determined that a hang occurred.
      /// </summary>
      public bool VhdmpHangWasObserved
      {
         get
         {
            // An absent registry value yields false and is not cached, so every read checks the
            // registry again until a value exists.
            bool vhdmpHangWasObserved = _vhdmpHangWasObserved ?? false;

            if (!_vhdmpHangWasObserved.HasValue && ConfigHelper.RegistryOnly.HasProperty(string.Empty, "VhdmpHangWasObserved"))
            {
               vhdmpHangWasObserved = ConfigHelper.RegistryOnly.GetPropertyAsBool(String.Empty, "VhdmpHangWasObserved");
               _vhdmpHangWasObserved = vhdmpHangWasObserved;
            }

            return vhdmpHangWasObserved;
         }
         set
         {
            _vhdmpHangWasObserved = value;
            // Written to the registry at once, so the flag survives a process restart.
            ConfigHelper.RegistryOnly.SetProperty(string.Empty, "VhdmpHangWasObserved", _vhdmpHangWasObserved.Value);
         }
      }

      /// <summary>
      /// Examines the records returned for the window and stops at the first one whose VhdFileName
      /// matches the disk. The stored flag becomes the passed-in value OR a match, so an earlier
      /// observation is never cleared here.
      /// </summary>
      public void DetectVhdmpHang(string vdiskFullPath, DateTime fromDateTime, DateTime toDateTime, bool vhdmpHangWasObserved)
      {
         EventLog.LogDebug(nameof(VhdmpHangMitigator), $"Looking for vhdmp.sys hang indicator for '{vdiskFullPath}'.");

         var queryEventId174 = "*[System[(EventID=4)]]";
         var eventRecords = EventLogHelper.GetEventRecords(VhdmpEventLogName, queryEventId174, fromDateTime, toDateTime, true, 100);
         EventLog.LogDebug(nameof(VhdmpHangMitigator), $"Found {eventRecords.Count} events in {VhdmpEventLogName} event log.");

         var hangWasDetected = false;

         foreach (EventRecord eventRecord in eventRecords)
         {
            // A missing VhdFileName becomes an empty string, which matches only if the disk path's
            // file name is also empty.
            var vhdmpEventFileName = EventLogHelper.UserProperty(eventRecord, "VhdFileName")?.ToString() ?? string.Empty;
            EventLog.LogDebug(nameof(VhdmpHangMitigator), $"Checking event's VhdFileName '{vhdmpEventFileName}'");

            // Matches on the full path or on the file name alone, ignoring case, so a path in
            // another folder with the same file name counts as the same disk.
            if (string.Compare(vhdmpEventFileName, vdiskFullPath, System.StringComparison.CurrentCultureIgnoreCase) == 0 ||
               string.Compare(Path.GetFileName(vhdmpEventFileName), Path.GetFileName(vdiskFullPath), System.StringComparison.CurrentCultureIgnoreCase) == 0)
            {
               // If the record is not an EventLogRecord this is null, and the XML saved below
               // falls back to the value already stored.
               _lastObservedVhdmpHangEvent = eventRecord as EventLogRecord;
               hangWasDetected = true;
               EventLog.LogDebug(nameof(VhdmpHangMitigator), $"Found vhdmp.sys hang indicator: {eventRecord.FormatDescription()}");
               EventLog.LogDebug(nameof(VhdmpHangMitigator), $"{eventRecord.ToXml()}");
               break;
            }
         }

         // The property setter writes the combined result to the registry.
         VhdmpHangWasObserved = vhdmpHangWasObserved | hangWasDetected;

         // If an event was detected then save its XML string to the registry
         if (hangWasDetected)
         {
            ConfigHelper.RegistryOnly.SetProperty(String.Empty, "LastObservedVhdmpHangEventXml", LastObservedVhdmpHangEventXml);
         }

         EventLog.LogDebug(nameof(VhdmpHangMitigator), $"Hang detection for '{vdiskFullPath}' completed.");
      }

      /// <summary>
      /// Writes true to the registry before the disk operation, so if the process ends before the
      /// returned object is disposed, the next run still reads true. Clearing the cache afterwards
      /// makes later getter calls reread the registry. Disposing the result runs DetectVhdmpHang
      /// over the window from now to 15 minutes later, combined with the saved prior flag.
      /// </summary>
      public IDisposable StartHangDetection(string vdiskFullPath)
      {
         bool savedVhdmpHangWasObserved = VhdmpHangWasObserved;
         VhdmpHangWasObserved = true;

         _vhdmpHangWasObserved = null;
         var fromDateTime = DateTimeEx.Now;
         // The window is fixed at start, so events logged more than 15 minutes later are not
         // examined, even if disposal happens after that.
         var toDateTime = fromDateTime.AddMinutes(15);

         EventLog.LogDebug(nameof(VhdmpHangMitigator), $"Starting hang detection for '{vdiskFullPath}' between '{fromDateTime.ToISO8601UtcString()}' and '{toDateTime.ToISO8601UtcString()}'.");

         return new DisposeAction((disposing) =>
         {
            DetectVhdmpHang(vdiskFullPath, fromDateTime, toDateTime, savedVhdmpHangWasObserved);
         }
         );
      }

      /// <summary>
      /// After this, the getter returns false until a value is written again.
      /// </summary>
      public void ResetVhdmpHangDetection()
      {
         ConfigHelper.RegistryOnly.DeleteProperty(string.Empty, "VhdmpHangWasObserved");
         ConfigHelper.RegistryOnly.DeleteProperty(string.Empty, "LastObservedVhdmpHangEventXml");
         _vhdmpHangWasObserved = null;
         _lastObservedVhdmpHangEvent = null;
      }

      /// <summary>
      /// Prefers the in-memory record. After a restart, or when the cast gave null, it returns the
      /// XML last stored in the registry, or an empty string.
      /// </summary>
      private string LastObservedVhdmpHangEventXml =>
         _lastObservedVhdmpHangEvent?.ToXml() ??
         ConfigHelper.RegistryOnly.GetProperty(String.Empty, "LastObservedVhdmpHangEventXml", String.Empty);

      /// <summary>
      /// Builds a default list of identifier strings, which the configuration value
      /// HangSusceptibleOSIds can replace, then parses each entry. An entry whose Parse throws is
      /// logged as a warning and skipped, so one bad entry does not drop the others.
      /// </summary>
      private IEnumerable<OSIdentifier> GetSusceptibleOSIds()
      {
         var susceptibleIds = new List<OSIdentifier>();
         var hangSusceptibleIds = new string[]
         {
            // OS_ID,WINDOWS_SKU_TYPE,VERSION_MAJOR,VERSION_MINOR,SERVICE_PACK_MAJOR,SERVICE_PACK_MINOR,IS_SERVER,IS_CLIENT,RELEASE_ID,BUILD_NUMBER,CurrentAssemblyString
            OSIdentifier.Create(WindowsSKUType.PRODUCT_PROFESSIONAL,             10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_PROFESSIONAL_N,           10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_PROFESSIONAL_E,           10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_PRO_WORKSTATION,          10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_PRO_WORKSTATION_N,        10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_PROFESSIONAL_WMC,         10, "1809").ToString(),

            OSIdentifier.Create(WindowsSKUType.PRODUCT_CORE,                     10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_CORE_COUNTRYSPECIFIC,     10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_CORE_N,                   10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_CORE_SINGLELANGUAGE,      10, "1809").ToString(),

            OSIdentifier.Create(WindowsSKUType.PRODUCT_HOME_BASIC,               10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_HOME_BASIC_N,             10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_HOME_BASIC_E,             10, "1809").ToString(),

            OSIdentifier.Create(WindowsSKUType.PRODUCT_HOME_PREMIUM,             10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_HOME_PREMIUM_N,           10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_HOME_PREMIUM_E,           10, "1809").ToString(),

            OSIdentifier.Create(WindowsSKUType.PRODUCT_ENTERPRISE,               10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_ENTERPRISE_N,             10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_ENTERPRISE_E,             10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_ENTERPRISE_EVALUATION,    10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_ENTERPRISE_N_EVALUATION,  10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_ENTERPRISE_S,             10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_ENTERPRISE_S_EVALUATION,  10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_ENTERPRISE_S_N,           10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_ENTERPRISE_S_EVALUATION,  10, "1809").ToString(),

            OSIdentifier.Create(WindowsSKUType.PRODUCT_EDUCATION,                10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_EDUCATION_N,              10, "1809").ToString(),

            OSIdentifier.Create(WindowsSKUType.PRODUCT_STARTER,                  10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_STARTER_E,                10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_STARTER_N,                10, "1809").ToString(),

            OSIdentifier.Create(WindowsSKUType.PRODUCT_ULTIMATE,                 10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_ULTIMATE_E,               10, "1809").ToString(),
            OSIdentifier.Create(WindowsSKUType.PRODUCT_ULTIMATE_N,               10, "1809").ToString(),
         };

         // The default list is joined with ';', the same separator used to split a configured
         // override.
         var defaultIds = string.Join(";", hangSusceptibleIds);
         var idsString = ConfigHelper.Default.GetProperty(string.Empty, "HangSusceptibleOSIds", defaultIds);
         var ids = idsString.Split(";".ToCharArray());

         foreach (var idString in ids)
         {
            try
            {
               EventLog.LogDebug(nameof(GetSusceptibleOSIds), $"OS Id: '{idString}'");
               susceptibleIds.Add(OSIdentifier.Parse(idString));
            }
            catch (Exception ex)
            {
               EventLog.LogError(ErrorLevel.Warning, nameof(GetSusceptibleOSIds), "", $"Failed parsing OS identifier '{idString}'", ex);
            }
         }

         return susceptibleIds;
      }

      private void UpdateIsSusceptibleOS()
      {
         var susceptibleOSIds = GetSusceptibleOSIds().ToList();

         // True if any listed identifier matches the current OS according to
         // IsOSSusceptibleToHang.
         _isSusceptibleOS = susceptibleOSIds.Any(osId => IsOSSusceptibleToHang(osId));

         EventLog.LogDebug(nameof(UpdateIsSusceptibleOS), $"IsSusceptibleOS: {_isSusceptibleOS}");
      }

      /// <summary>
      /// Matches either an identical identifier, or the same SKU, major version and server flag
      /// with a release id at or above the listed one, compared case-insensitively as strings.
      /// Example: with 1809 listed, a current release of 2004 compares greater and matches, while
      /// 1803 does not.
      /// </summary>
      private bool IsOSSusceptibleToHang(OSIdentifier osId)
      {
         bool result = OSIdentifier.CurrentOSId == osId;

         if (!result)
         {
            result = OSIdentifier.CurrentOSId.SKU == osId.SKU &&
                     OSIdentifier.CurrentOSId.VersionMajor == osId.VersionMajor &&
                     OSIdentifier.CurrentOSId.IsServer == osId.IsServer &&
                     string.Compare(OSIdentifier.CurrentOSId.ReleaseId, osId.ReleaseId, System.StringComparison.InvariantCultureIgnoreCase) >= 0;
         }

         return result;
      }
   }
}
