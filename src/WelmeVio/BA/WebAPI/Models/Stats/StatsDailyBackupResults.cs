/*
 * Daily backup statistics: for one date, how many backups ended with each result status. The
 * statuses are serialized as their enum names.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models.Stats
{
public class StatsDailyBackupResults
{
    public DateTime BackupDate { get; set; }
    public IEnumerable<StatsDailyBackupResult> DailyBackupResults { get; set; }
}

public class StatsDailyBackupResult
{
    [JsonConverter(typeof(StringEnumConverter))]
    public OperationResultStatus ResultStatus { get; set; }
    public int Count { get; set; }
}
}
