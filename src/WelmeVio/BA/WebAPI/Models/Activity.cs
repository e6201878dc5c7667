/*
 * Web API model of one activity as clients see it: identity and parent linkage, job id and title,
 * status and result, an optional detail object, progress figures, backup size and label,
 * timestamps and a report link. The enum members are written as their names, not numbers.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Core;
using WelmeVio.Ransomware;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Web.Http.ModelBinding;
using WelmeVio.Activities;

namespace WelmeVio.BA.WebAPI.Models
{
  public class Activity
  {
    public String Id { get; set; }
    public String Key { get; set; }
    public String ParentActivityId { get; set; }
    public String JobId { get; set; }
    public String Title { get; set; }
    [JsonConverter(typeof(StringEnumConverter))]
    public OperationStatus Status { get; set; }
    [JsonConverter(typeof(StringEnumConverter))]
    public OperationResultStatus ResultStatus { get; set; }
    public ActivityDetail Detail { get; set; }

    public bool HasProgress { get; set; }
    public bool HasMaxProgress { get; set; }
    [JsonConverter(typeof(StringEnumConverter))]
    public ProgressType ProgressType { get; set; }
    public double MaxProgress { get; set; }
    public double CurrentProgress { get; set; }
    public bool CancelEnabled { get; set; }
    public string BackupSize { get; set; }
    public string BackupLabel { get; set; }

    public DateTime CreateDateTime { get; set; }
    public DateTime StartDateTime { get; set; }
    public DateTime EndDateTime { get; set; }
    public string ReportUri { get; set; }
    /// <summary>
    /// Serializes with default settings, but the StringEnumConverter attributes on the properties
    /// still apply, so the status and progress enums appear as names in the output.
    /// </summary>
    public override string ToString() => JsonConvert.SerializeObject(this);
    public string Duration { get; set; }
  }
}
