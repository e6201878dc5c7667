/*
 * Picks which product build the program runs as and gives that build's names, identifiers and
 * registry locations. A static constructor finds every subclass in the assembly by reflection and
 * keeps one instance per lowercased product ID. Instance chooses among these, first by the
 * licensed build, then by the build recorded under the provider's HKLM registry key, and otherwise
 * the default PrineRex build. The registry value "Software" holds the build and "SoftwareId" holds
 * a tamper-resistant value from the provider; the switch methods write these values and the
 * registry read checks them. SoftwareInfoProvider must be set before any registry reading or
 * writing has an effect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace WelmeVio.Software
{
    public abstract class Software : ISoftware
    {
        /// <summary>
        /// Backing field for Edition. Derived constructors assign it only after the base
        /// constructor has used ProductName, so it does not change ApplicationName.
        /// </summary>
        protected string edition;

        //SOFTWARE PRODUCT IDS
        public const string ProductID_BA = "ba";
        public const string ProductID_BADesktop = "badesktop";
        public const string ProductID_BAMM = "bamm";
        public const string ProductID_Kamino = "kamino";
        public const string ProductID_WFH = "wfh";

        //SOFTWARE EDITIONS
        public const string Edition_BA_Default_Classic = "Classic";
        public const string Edition_Desktop = "Desktop";
        public const string Edition_WFH = "Desktop";

        //REGISTRY PATHS
        protected const string SoftwareRegistryBaseKeyFormat = "SOFTWARE\\Cortex I.T\\{0}"; //Used to extract root key 
        protected const string SoftwareRegistryBaseKeyFormat_Wow6432Node = "SOFTWARE\\Wow6432Node\\Cortex I.T\\{0}";

        #region "Instance"

        /// <summary>
        /// Holds the license-chosen product ID. Null or empty means no license, and the
        /// LicensedBuild setter keeps any other value to a key that is present in builds.
        /// </summary>
        private static string _licensedBuild = "";

        /// <summary>
        /// Static field initializers, including defaultSoftware, run before this body. Each
        /// subclass needs a public parameterless constructor, because its instance is created by
        /// invoking that constructor.
        /// </summary>
        static Software()
        {
            //Load all available software builds
            Software.builds = new Dictionary<string, Software>();
            Type baseType = typeof(Software);
            Type[] nestedTypes;
            try { nestedTypes = baseType.Assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { nestedTypes = e.Types; } // types naming an assembly this machine lacks come back null
            foreach (Type st in nestedTypes)
                if (st != null && st.IsSubclassOf(baseType))
                {
                    // Each created instance runs the Software constructor, so its ApplicationName
                    // is fixed here from the edition-less product name.
                    var i = (Software)st.GetConstructor(Type.EmptyTypes)
                          .Invoke(null);

                    // Keys are lowercased so that registry values in any case match. A later
                    // subclass with an ID already in use is skipped, so the first one found wins.
                    var productId = i.ProductID.ToLower();
                    if (!Software.builds.ContainsKey(productId))
                        Software.builds.Add(productId, i);
                }
        }

        public static WelmeVio.SoftwareInfo.ISoftwareInfoProvider SoftwareInfoProvider { set { softwareInfoProvider = value; } }

        /// <summary>
        /// The license wins over the registry. With LicensedBuild "badesktop" and registry "ba",
        /// the desktop build is returned; if neither matches, the plain PrineRex build with ID "ba"
        /// is returned.
        /// </summary>
        public static ISoftware Instance
        {
            get
            {
                //Try license first
                if (!String.IsNullOrEmpty(Software.LicensedBuild) && builds.ContainsKey(Software.LicensedBuild))
                    return builds[Software.LicensedBuild];

                //Try registry
                var build = GetBuildFromRegistry();
                // Only the registry value is lowercased here, so a licensed build must already be
                // lowercase to match.
                if (!String.IsNullOrEmpty(build) && builds.ContainsKey(build.ToLower()))
                    return builds[build.ToLower()];

                //Defaults
                return Software.defaultSoftware;
            }
        }

        //LICENSING
        public static string LicensedBuild
        {
            get
            {
                return _licensedBuild;
            }
            // An unknown non-empty value clears the license instead of keeping the old one, while
            // null or empty is stored as given. The lookup is case-sensitive, so "BA" is rejected
            // and "ba" is kept.
            set
            {
                //Only support licenses if it's a known build
                if (!String.IsNullOrEmpty(value) && !Software.builds.ContainsKey(value))
                {
                    _licensedBuild = "";
                    return;
                }

                _licensedBuild = value;
            }
        }

        //SOFTWARE MANAGEMENT
        private static Software defaultSoftware = new PrineRexSoftware();
        /// <summary>
        /// Filled only by the static constructor. It maps each lowercased product ID to the single
        /// shared instance that Instance returns.
        /// </summary>
        private readonly static Dictionary<string, Software> builds;
        private static SoftwareInfo.ISoftwareInfoProvider softwareInfoProvider;

        /// <summary>
        /// True when the provider's HKLM key holds a "Software" value of any type. No provider, no
        /// key or any registry failure gives false.
        /// </summary>
        public static bool VersionChosen
        {
            get
            {
                if (softwareInfoProvider != null)
                {
                    try
                    {
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(softwareInfoProvider.RegKeyPath))
                        {
                            return key?.GetValue("Software") != null;
                        }
                    }
                    catch
                    {
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns null when there is no provider or no key. Otherwise it returns the "Software"
        /// value as a string, or null when that value fails the SoftwareId check. An exception is
        /// swallowed, and whatever build was read before it is returned.
        /// </summary>
        private static string GetBuildFromRegistry()
        {
            string build = null;
            if (softwareInfoProvider != null)
            {
                try
                {
                    string softwareId;
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(softwareInfoProvider.RegKeyPath))
                    {
                        if (key == null) return null;
                        build = key.GetValue("Software") as string;
                        softwareId = key.GetValue("SoftwareId") as string;
                    }
                    // Check software has not been altered to show a higher edition
                    var defaultValidated = softwareId == softwareInfoProvider.GetTamperResistantValue("");
                    // SoftwareId passes if it equals the provider value for an empty build, as
                    // written by InitializeTamperResistance, or the value for the stored build
                    // itself, as a forced switch writes.
                    var validated = softwareId == softwareInfoProvider.GetTamperResistantValue(build);
                    if (!defaultValidated && !validated)
                    {
                        return null;
                    }
                }
                catch
                {
                }
            }
            return build;
        }

        /// <summary>
        /// Writes the empty-build SoftwareId only when none exists, so builds set later by unforced
        /// switches can still pass the registry check. The key is opened writable, and no provider,
        /// a missing key or a failed write leaves the registry unchanged.
        /// </summary>
        public static void InitializeTamperResistance()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(softwareInfoProvider.RegKeyPath, true))
                {
                    if (key == null) return;
                    if (key.GetValue("SoftwareId") == null)
                    {
                        string newHash = softwareInfoProvider.GetTamperResistantValue("");
                        key.SetValue("SoftwareId", newHash);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true when the key opened and its value now equals build, whether or not it
        /// changed; switched is true only when it changed. Returns false with no provider, no key
        /// or any registry failure.
        /// </summary>
        private static bool SetBuildToRegistry(string build, bool forced, out bool switched)
        {
            switched = false;
            if (softwareInfoProvider != null)
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(softwareInfoProvider.RegKeyPath, true))
                    {
                        if (key == null)
                            return false;

                        // This is a culture-aware, case-sensitive compare. A missing or non-string
                        // value reads as null, which differs from any non-null build, so the build
                        // gets written.
                        if (String.Compare(key.GetValue("Software") as string, build) != 0)
                        {
                            switched = true;
                            key.SetValue("Software", build);
                            // An unforced switch keeps the old SoftwareId, so the new build passes
                            // only if that ID matches the empty-build value or the new build's
                            // value. For example, with the empty-build ID still in place, a trial
                            // switch to "badesktop" is accepted.
                            if (forced)
                            {
                                var softVal = softwareInfoProvider.GetTamperResistantValue(build);
                                key.SetValue("SoftwareId", softVal);
                            }
                        }
                    }
                    return true;
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// An unknown build returns false without touching the registry. A known build is written
        /// with a matching SoftwareId, so GetBuildFromRegistry accepts it.
        /// </summary>
        public static bool SwitchBuildFromLicense(string theBuild, out bool switched)
        {
            switched = false;
            return builds.ContainsKey(theBuild) && SetBuildToRegistry(theBuild, true, out switched);
        }

        /// <summary>
        /// Writes any build string, known or not, and keeps the existing SoftwareId; the success
        /// result is discarded.
        /// </summary>
        public static void SwitchBuildDuringTrial(string build)
        {
            bool switched;//not important in this case
            SetBuildToRegistry(build, false, out switched);
        }

        #endregion

        public abstract string BaseProductName { get; }
        /// <summary>
        /// An empty edition on the "ba" build reads "PrineRex Classic". Other builds with an
        /// empty edition show just the base name.
        /// </summary>
        public virtual string ProductName
        {
            get
            {
                if (String.IsNullOrEmpty(this.Edition))
                    return (this.ProductID == Software.ProductID_BA ? BaseProductName + " " + Software.Edition_BA_Default_Classic : BaseProductName);
                else
                    return BaseProductName + " " + this.Edition;
            }
        }
        public virtual string ApplicationName { get; set; }

        //Software
        protected Software()
        {
            this.edition = String.Empty;
            // ProductName calls the derived ProductID and BaseProductName overrides before the
            // derived constructors run, while edition is still empty. Those overrides return
            // constants, so the result is well defined.
            this.ApplicationName = this.ProductName;
            this.AutoSubmitDiagnostics = false;
        }
        public abstract string ProductID { get; }
        public virtual string Edition
        {
            get { return this.edition; }
            set { this.edition = value; }
        }

        public virtual string GetWindowTitle(string subtitle)
        {
            if (string.IsNullOrWhiteSpace(subtitle))
                return this.ProductName;

            // Example: subtitle "Restore" gives "PrineRex Classic - Restore".
            return string.Format("{0} - {1}", this.ProductName, subtitle);
        }

        /// <summary>
        /// These are exact, case-sensitive compares with ProductID, and because the five IDs
        /// differ, at most one of them is true for a build.
        /// </summary>
        public bool IsBA { get { return this.ProductID == Software.ProductID_BA; } }
        public bool IsDesktop { get { return this.ProductID == Software.ProductID_BADesktop; } }
        public bool IsMultiSite { get { return this.ProductID == Software.ProductID_BAMM; } }
        public bool IsKamino { get { return this.ProductID == Software.ProductID_Kamino; } }
        public bool IsWFH { get { return this.ProductID == Software.ProductID_WFH; } }
        public bool AutoSubmitDiagnostics { get; protected set; }

        protected abstract string RegistryKey_Live { get; }
        protected abstract string RegistryKey_Beta { get; }

        /// <summary>
        /// Formatting with an empty name leaves a trailing backslash, which Trim removes, giving
        /// the shared parent path of every build's key.
        /// </summary>
        public string BaseRoot { get { return String.Format(SoftwareRegistryBaseKeyFormat, "").Trim('\\'); } }
        /// <summary>
        /// For PrineRex this ends in "\PrineRex", and the Beta forms end in "\PrineRexBeta". The
        /// Wow6432Node forms place the same names under the 32-bit registry path.
        /// </summary>
        public string BaseKey { get { return String.Format(SoftwareRegistryBaseKeyFormat, RegistryKey_Live); } }
        public string BaseKeyBeta { get { return String.Format(SoftwareRegistryBaseKeyFormat, RegistryKey_Beta); } }
        public string BaseKeyWow6432Node { get { return String.Format(SoftwareRegistryBaseKeyFormat_Wow6432Node, RegistryKey_Live); } }
        public string BaseKeyBetaWow6432Node { get { return String.Format(SoftwareRegistryBaseKeyFormat_Wow6432Node, RegistryKey_Beta); } }

        public static bool IsDebugger { get; set; }

        public virtual string PipeNameCoreService { get { return "welmeviocoreservice"; } }
        public virtual string PipeNameBAService { get { return "baservice"; } }
    }
}
