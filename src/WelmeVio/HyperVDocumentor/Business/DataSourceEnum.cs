/*
 * Three data sources, with their numbers fixed at 0, 1 and 2.
 */
namespace WelmeVio.HyperVDocumentor.Business
{  
    public enum DataSourceEnum
    {
        ConfigurationFile = 0,
        WMI = 1,
        Registry = 2,
    }
}
