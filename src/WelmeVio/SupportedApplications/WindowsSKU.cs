/*
 * Groups WindowsSKUType values into static lists for checking which category a SKU falls in:
 * server core editions, the Hyper-V product, and the medium business server roles. The lists are
 * static, so all callers share one instance of each, and because List is mutable, any Add or
 * Remove changes every later lookup. The instance constructor holds no state.
 */
namespace WelmeVio.SupportedApplications
{
    using System.Collections.Generic;

    public class WindowsSKU
    {
        public WindowsSKU()
        {
        }

        /// <summary>
        /// Windows SKUs that are CORE INSTALLS.
        /// </summary>
        /// <see cref="https://en.wikipedia.org/wiki/List_of_Microsoft_Windows_versions"/>
        public static readonly List<WindowsSKUType> CoreInstalls = new List<WindowsSKUType>()
        {
            WindowsSKUType.PRODUCT_DATACENTER_SERVER_CORE,
            WindowsSKUType.PRODUCT_DATACENTER_SERVER_CORE_V,
            WindowsSKUType.PRODUCT_ENTERPRISE_SERVER_CORE,
            WindowsSKUType.PRODUCT_ENTERPRISE_SERVER_CORE_V,
            WindowsSKUType.PRODUCT_STANDARD_SERVER_CORE,
            WindowsSKUType.PRODUCT_STANDARD_SERVER_CORE_V,
            WindowsSKUType.PRODUCT_WEB_SERVER_CORE,
        };

        public static readonly List<WindowsSKUType> HyperVInstalls = new List<WindowsSKUType>()
        {
            WindowsSKUType.PRODUCT_HYPERV,
        };

        public static readonly List<WindowsSKUType> EBSInstalls = new List<WindowsSKUType>()
        {
            WindowsSKUType.PRODUCT_MEDIUMBUSINESS_SERVER_MANAGEMENT,
            WindowsSKUType.PRODUCT_MEDIUMBUSINESS_SERVER_MESSAGING,
            WindowsSKUType.PRODUCT_MEDIUMBUSINESS_SERVER_SECURITY,
        };
    }
}
