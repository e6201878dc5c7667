/*
 * Named groups of storage usage figures, each giving a size for one usage type. The types are
 * serialized as their enum names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models.Stats
{
public class StatsStorageUsages
{
    public string Name { get; set; }
    public IEnumerable<StatsStorageUsage> Usages { get; set; }
}

public class StatsStorageUsage
{
    [JsonConverter(typeof(StringEnumConverter))]
    public StorageUsageType UsageType { get; set; }
    public float UsageSize { get; set; }
}
}
