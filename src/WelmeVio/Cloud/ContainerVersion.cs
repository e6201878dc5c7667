/*
 * Wraps an integer format version; the static current version is one shared instance holding 2.
 */
namespace WelmeVio.Cloud;

using Newtonsoft.Json;

public class ContainerVersion(int version)
{
    public int Version { get; } = version;

    [JsonIgnore]
    private static ContainerVersion _currentContainerVersion = new ContainerVersion(2);

    [JsonIgnore]
    public static ContainerVersion CurrentContainerVersion => _currentContainerVersion;
}
