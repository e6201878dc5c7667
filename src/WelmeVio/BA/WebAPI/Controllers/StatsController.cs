/*
 * Serves dashboard statistics over HTTP: backup counts and report links, a daily success trend,
 * per-storage size trends, failed backup listings and current storage usage. Most endpoints read
 * backup or storage records through a fresh BackupAndRestoreDatabaseContext that is disposed
 * within the request, while the available-backups summary comes from KnownBackups. The two storage
 * endpoints share GetStorageInfo, which selects disk and network storages with media usage and
 * groups them by name. Every endpoint catches any exception, logs it as critical and answers 500
 * with the error wrapped in an OperationResult.
 */
namespace WelmeVio.BA.WebAPI.Controllers {
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Net;
  using System.Web.Http;
  using System.Web.Http.Description;

  using WelmeVio.BA.BackupEngines;
  using WelmeVio.BA.BackupReporting;
  using WelmeVio.BA.DiscoverBackup;
  using WelmeVio.BA.WebAPI.Models;
  using WelmeVio.BA.WebAPI.Models.Stats;
  using WelmeVio.Logging;

  public class StatsController : ApiController {
    /// <summary>
    /// Runs once before the type is first used, loading the localized settings registered for this
    /// controller.
    /// </summary>
    static StatsController() {
      NextBackupMultiplier = 1.2;
      Globalization.LocalizedSettings.Load(typeof(StatsController));
    }

    private static double NextBackupMultiplier { get; }

    [Route(@"api/v1/Stats/availablebackups")]
    [ResponseType(typeof(AvailableBackups))]
    public IHttpActionResult GetAvailableBackups() {
      AvailableBackups availableBackups = new AvailableBackups();
      try {
        // Sorting ascending by StartTime makes the first entry the oldest backup and the last one
        // the latest.
        var knownBackups = KnownBackups.LoadAll().Backups.OrderBy(b => b.StartTime).ToList();
        int backupsCount = knownBackups.Count;
        availableBackups.TotalBackups = backupsCount;
        // With no backups only TotalBackups (0) is set; the dates and report URLs keep their
        // defaults.
        if (backupsCount > 0) {
          var firstBackup = knownBackups[0];
          var lastBackup = knownBackups[backupsCount - 1];
          availableBackups.LatestBackup = lastBackup.StartTime;
          availableBackups.OldestBackup = firstBackup.StartTime;
          // Report links are built from the named route BackupReportByKeyRoute, keyed by the
          // backup's ExecutionKey.
          availableBackups.LatestReportUrl = this.Url.Link("BackupReportByKeyRoute", new { IdOrKey = lastBackup.ExecutionKey });
          availableBackups.OldestReportUrl = this.Url.Link("BackupReportByKeyRoute", new { IdOrKey = firstBackup.ExecutionKey });
        }
      } catch (Exception exception) {
        EventLog.LogError(ErrorLevel.Critical, nameof(StatsController), "", "Failed getting available backups", exception);
        return this.Content(HttpStatusCode.InternalServerError, OperationResult.Error(exception));
      }

      return this.Ok(availableBackups);
    }

    [Route(@"api/v1/Stats/backupsuccesstrend/days/{numberOfDays}")]
    [ResponseType(typeof(IEnumerable<StatsDailyBackupResults>))]
    public IHttpActionResult GetBackupSuccessTrend(int numberOfDays) {
      List<StatsDailyBackupResults> changes = new List<StatsDailyBackupResults>();
      try {
        List<Backup> backups;
        using (BackupAndRestoreDatabaseContext dbContext = new BackupAndRestoreDatabaseContext()) {
          backups = dbContext.Backups.ToList();
        }

        // Backups of the LazarusEngine engine type are excluded; the rest are bucketed by the
        // calendar day of their start.
        var grouped = backups.Where(backup => backup.EngineType != BackupEngineType.LazarusEngine).GroupBy(backup => backup.StartDateTime.Date);

        DateTime now = DateTime.Today;
        // The window is the numberOfDays days ending today, excluding nDatesAgo itself: for 3 it
        // covers today-2, today-1 and today.
        DateTime nDatesAgo = DateTime.Today.AddDays(-numberOfDays);

        var backupsGroupedByDate = grouped.Where(g => (g.Key > nDatesAgo) && (g.Key <= now)).OrderBy(g => g.Key).ToList();

        // index walks the date-sorted groups in step with the day loop, so each group is consumed
        // exactly when its day comes up.
        int index = 0;
        // One entry is produced per day, so the result holds numberOfDays items when that is
        // positive and none otherwise.
        for (DateTime date = nDatesAgo.AddDays(1); date <= now; date = date.AddDays(1)) {
          var statsDailyBackupResults = new List<StatsDailyBackupResult>();
          StatsDailyBackupResults result = null;
          if (index < backupsGroupedByDate.Count() && backupsGroupedByDate[index].Key == date) {
            var group = backupsGroupedByDate[index++];
            // Each day with backups gets three counts: Complete as Success, CompleteWithWarnings
            // or Incomplete as MajorWarnings, and Failed as Errors.
            statsDailyBackupResults.Add(GetStatsDailyBackupResult(group, OperationResultStatus.Success, new[] { BackupReportStatus.Complete }));
            statsDailyBackupResults.Add(GetStatsDailyBackupResult(group, OperationResultStatus.MajorWarnings, new[] { BackupReportStatus.CompleteWithWarnings, BackupReportStatus.Incomplete }));
            statsDailyBackupResults.Add(GetStatsDailyBackupResult(group, OperationResultStatus.Errors, new[] { BackupReportStatus.Failed }));

            result = new StatsDailyBackupResults() {
              BackupDate = date,
              DailyBackupResults = statsDailyBackupResults
            };
          } else {
            // Days without backups still appear, with an empty result list, so the trend has no
            // gaps.
            result = new StatsDailyBackupResults() {
              BackupDate = date,
              DailyBackupResults = new List<StatsDailyBackupResult>()
            };
          }

          changes.Add(result);
        }
      } catch (Exception exception) {
        EventLog.LogError(ErrorLevel.Critical, nameof(StatsController), "", "Failed getting backup success trend", exception);
        return this.Content(HttpStatusCode.InternalServerError, OperationResult.Error(exception));
      }

      return this.Ok(changes);
    }

    [Route(@"api/v1/Stats/storagetotalbackupsize/days/{numberOfDays}")]
    [ResponseType(typeof(IEnumerable<TrendItem>))]
    public IHttpActionResult GetStorageBackupSizes(int numberOfDays) {
      try {
        using (BackupAndRestoreDatabaseContext dbContext = new BackupAndRestoreDatabaseContext()) {
          List<TrendItem> trendItems = new List<TrendItem>();

          var storagesByName = GetStorageInfo(dbContext);

          foreach (var kvp in storagesByName) {
            // Oldest first, so lastSize ends up as the latest positive size seen before the
            // window.
            List<Storage> storagesForName = kvp.Value.OrderBy(g => g.Backup.StartDateTime).ToList();
            if (storagesForName.LastOrDefault() != null) {
              DateTime now = DateTime.Today;
              // Window start: for numberOfDays 7 it is today-6, giving seven slots through today.
              DateTime nDatesAgo = DateTime.Today.AddDays(-numberOfDays + 1);

              string storageName = kvp.Key;
              SeriesItem[] seriesItems = new SeriesItem[numberOfDays];

              ulong lastSize = 0;
              foreach (Storage storageItem in storagesForName) {
                DateTime startDate = storageItem.Backup.StartDateTime.Date;
                if (startDate > now) {
                  continue;
                }

                if (startDate < nDatesAgo) {
                  // A zero size never overwrites a known size, so the carried value is the last
                  // positive one before the window.
                  lastSize = storageItem.BackupsSizeOnMedium > 0 ? storageItem.BackupsSizeOnMedium : lastSize;
                } else {
                  // Maps the day to its slot: with 7 days, today gives 6 and today-6 gives 0.
                  int idx = numberOfDays - (now - startDate).Days - 1;
                  if (seriesItems[idx] is null) {
                    // Slot names are the day in invariant sortable format, matching the names
                    // given to filler slots below.
                    seriesItems[idx] = new SeriesItem() { name = startDate.ToString("s", CultureInfo.InvariantCulture) };
                  }

                  // Several records on one day overwrite the slot, leaving the latest; a zero size
                  // falls back to the pre-window lastSize.
                  var value = GetSizeInGb(storageItem.BackupsSizeOnMedium > 0 ? storageItem.BackupsSizeOnMedium : lastSize);
                  seriesItems[idx].value = value;
                }
              }

              // Fill the leading days with the last size known before the period
              int i = -1;
              // Stops at the first filled slot; i is then that slot's index, or numberOfDays if no
              // slot was filled.
              while (++i < numberOfDays) {
                if (seriesItems[i] != null) {
                  break;
                }

                seriesItems[i] = new SeriesItem() { name = nDatesAgo.AddDays(i).ToString("s", CultureInfo.InvariantCulture), value = GetSizeInGb(lastSize) };
              }

              // Copy whatever is missing from the last found element
              for (int idx = (i > 0) ? i : 1; idx < numberOfDays; idx++) {
                // Starts at 1 when slot 0 was already filled, because each gap copies the slot
                // before it, which by then is always set.
                if (seriesItems[idx] is null) {
                  seriesItems[idx] = new SeriesItem() { name = nDatesAgo.AddDays(idx).ToString("s", CultureInfo.InvariantCulture), value = seriesItems[idx - 1].value };
                }
              }

              // Each storage yields one series of exactly numberOfDays points.
              trendItems.Add(new TrendItem() {
                name = storageName,
                series = seriesItems
              });
            }
          }

          return this.Ok(trendItems);
        }
      } catch (Exception exception) {
        EventLog.LogError(ErrorLevel.Critical, nameof(StatsController), "", "Failed getting storage backup sizes", exception);
        return this.Content(HttpStatusCode.InternalServerError, OperationResult.Error(exception));
      }
    }

    [Route(@"api/v1/Stats/failedbackups")]
    [ResponseType(typeof(IEnumerable<FailedBackup>))]
    public IHttpActionResult GetFailedBackups() {
      try {
        using (BackupAndRestoreDatabaseContext dbContext = new BackupAndRestoreDatabaseContext()) {
          // Warnings and incomplete runs are listed here alongside Failed ones, newest first.
          // ToList materialises the rows before the Select, so the projection, which uses Split,
          // ToErrorTitle and Url.Link, runs in memory. JobId is the ExecutionKey up to its first
          // dot, so "a.b" gives "a", and a key without a dot is used whole.
          var failedBackups = dbContext.Backups.Where(b => b.Status == BackupReportStatus.Failed ||
                                                          b.Status == BackupReportStatus.Incomplete ||
                                                          b.Status == BackupReportStatus.CompleteWithWarnings).OrderByDescending(b => b.StartDateTime).ToList()
                                                          .Select(b => new FailedBackup() {
                                                            JobId = b.ExecutionKey.Split('.')[0],
                                                            JobName = b.JobName,
                                                            FailureReasons = b.BackupConditions
                                                                              .Select(c => BackupConditionData.ToErrorTitle(c.Code)),
                                                            ReportUrl = this.Url.Link("BackupReportByKeyRoute", new { IdOrKey = b.ExecutionKey })
                                                          }).ToList();

          return this.Ok(failedBackups);
        }
      } catch (Exception exception) {
        EventLog.LogError(ErrorLevel.Critical, nameof(StatsController), "", "Failed getting failed backups", exception);
        return this.Content(HttpStatusCode.InternalServerError, OperationResult.Error(exception));
      }
    }

    [Route(@"api/v1/Stats/storageusage")]
    [ResponseType(typeof(IEnumerable<StatsStorageUsages>))]
    public IHttpActionResult GetStorageUsage() {
      List<StatsStorageUsages> storageUsages = new List<StatsStorageUsages>();
      try {
        using (BackupAndRestoreDatabaseContext dbContext = new BackupAndRestoreDatabaseContext()) {
          var storagesByName = GetStorageInfo(dbContext);

          foreach (var kvp in storagesByName) {
            string name = kvp.Key;

            // Get the last storage usage by start date time
            Storage lastStorageUsage = kvp.Value.OrderBy(g => g.Backup.StartDateTime).LastOrDefault();

            // Only the most recent record per storage name is reported, split into backup data,
            // other data and free space.
            if (lastStorageUsage != null) {
              var storageUsageKey = new StatsStorageUsage() {
                UsageType = StorageUsageType.BackupStorage,
                UsageSize = lastStorageUsage.BackupsSizeOnMedium,
              };

              var otherDataStorageUsage = new StatsStorageUsage() {
                UsageType = StorageUsageType.OtherData,
                UsageSize = lastStorageUsage.OtherDataSize,
              };

              var freeSpaceStorageUsage = new StatsStorageUsage() {
                UsageType = StorageUsageType.FreeSpace,
                UsageSize = lastStorageUsage.FreeSize,
              };

              StatsStorageUsages storageUsage = new StatsStorageUsages() {
                Name = name,
                Usages = new List<StatsStorageUsage> { storageUsageKey, otherDataStorageUsage, freeSpaceStorageUsage }
              };

              storageUsages.Add(storageUsage);
            }
          }
        }
      } catch (Exception exception) {
        EventLog.LogError(ErrorLevel.Critical, nameof(StatsController), "", "Failed getting storage usage", exception);
        return this.Content(HttpStatusCode.InternalServerError, OperationResult.Error(exception));
      }

      return this.Ok(storageUsages);
    }

    /// <summary>
    /// Converts bytes to binary gigabytes: 2147483648 gives 2.0.
    /// </summary>
    private double GetSizeInGb(ulong size) {
      return size / 1024.0 / 1024.0 / 1024.0;
    }

    private IDictionary<string, List<Storage>> GetStorageInfo(BackupAndRestoreDatabaseContext dbContext) {
      // Keys compare ignoring case, so groups whose names differ only by letter case are merged
      // into one list.
      Dictionary<string, List<Storage>> storagesByName = new Dictionary<string, List<Storage>>(StringComparer.OrdinalIgnoreCase);

      // Only storages with media usage on disk or network media are considered.
      foreach (var group in dbContext.Storages.Where(storage => (storage.HasMediaUsage) && ((storage.StorageType == MediaUsageTypes.Disk) || (storage.StorageType == MediaUsageTypes.Network))).GroupBy(storage => storage.Name)) {
        List<Storage> storagesForName;

        string name = group.Key;
        if (!storagesByName.TryGetValue(name, out storagesForName)) {
          storagesForName = new List<Storage>();
          storagesByName.Add(name, storagesForName);
        }

        storagesForName.AddRange(group);
      }

      return storagesByName;
    }

    /// <summary>
    /// Counts the backups in one day's group whose status is any of reportStatus, labelled with the
    /// given result status.
    /// </summary>
    private StatsDailyBackupResult GetStatsDailyBackupResult(IGrouping<DateTime, Backup> group, OperationResultStatus status, BackupReportStatus[] reportStatus) {
      StatsDailyBackupResult statsDailyBackupResult = new StatsDailyBackupResult() {
        ResultStatus = status,
        Count = group.Count(x => reportStatus.Contains(x.Status))
      };

      return statsDailyBackupResult;
    }
  }
}
