/*
 * Three-way garbage collection setting, including an option that leaves it unchanged.
 */
namespace WelmeVio.BA.CloudCity.Status
{
    public enum CloudCityGarbageCollectionEnableStatus
    {
        Enabled,
        Disabled,
        Unchanged
    }
}
