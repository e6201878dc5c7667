namespace WelmeVio.SupportedApplications.SBS2003 {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]    
    internal class Resources {
        
        /// <summary>
        /// Created lazily on first access. Without locking, two threads may each build one, which
        /// gives the same result.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceManager;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceManager, null)) {
                    // The base name must match the namespace-qualified embedded resource name, or
                    // GetString finds nothing.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WelmeVio.SupportedApplications.SBS2003.Resources", typeof(Resources).Assembly);
                    resourceManager = temp;
                }
                return resourceManager;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to the management page that redirects to the local management interface.
        /// </summary>
        public static string ManagementHTML {
            get {
                // Returns null if no resource named "managementHTML" exists for the current
                // culture or the neutral culture.
                return ResourceManager.GetString("managementHTML");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to the readme that explains the backup module has replaced the built-in backup component.
        /// </summary>
        public static string ReadmeText {
            get {
                // Returns null if the "readmeText" resource is absent.
                return ResourceManager.GetString("readmeText");
            }
        }
    }
}
