using System;
using System.Linq;

using WelmeVio.Functional;
using WelmeVio.Globalization;


namespace WelmeVio.VSSInterop
{
    /// <summary>
    /// Comparison, ordering and display-name helpers for VSS writer components. Hyper-V components
    /// get extra display handling.
    /// </summary>
    public static class ComponentUtil
    {
        [LocalizedSetting]
        private static string lsOnlineBackup = "Online Backup";
        [LocalizedSetting]
        private static string lsOfflineBackup = "Offline Backup";
        [LocalizedSetting]
        private static string lsReplicaBackupWarning = "Warning: This is a Hyper-V replica. Windows does not support restoring from such backups.\nUse the primary virtual machine backup to achieve this.";
        [LocalizedSetting]
        private static string lsReplicaTag = "Replica";
        [LocalizedSetting]
        private static string lsHyperVOverSMB3Warning = "Warning: This Hyper-V guest uses a SMB3 fileshare as storage.\nImaging jobs cannot back up such guests. Please use a File Replication or File Archiving backup job.";
        private static string lsHyperVOverSMB3Tag = "SMB";

        // hard-coded Microsoft writer GUIDs
        public static Guid HyperVGuid = new Guid( "{66841cd4-6ded-4f4b-8f17-fd23f8ddc3de}" );
        public static Guid MSMQGuid = new Guid( "{7e47b561-971a-46e6-96b9-696eeaa53b2a}" );
        public static Guid MSSQLGuid = new Guid( "{a65faa63-5ea8-4ebc-9dbd-a0c4db26912a}" );


        /// <summary>
        /// Runs before any member of this class is first used, so the localized strings are loaded
        /// before the first display name is built.
        /// </summary>
        static ComponentUtil()
        {
            LocalizedSettings.Load( typeof( ComponentUtil ) );
        }


        /// <summary>
        /// Checks if two components point to the same item
        /// </summary>
        /// <param name="c1">First component to be tested</param>
        /// <param name="c2">Second component to be tested</param>
        /// <returns>True if the components point to the same item, otherwise false</returns>
        public static bool AreSame( IComponent c1, IComponent c2 )
        {
            // The writer ID must match exactly. Path and name are compared case-insensitively
            // through invariant upper-casing, so "Data\DB" and "data\db" count as the same.
            if ( c1.WriterId != c2.WriterId )
                return false;

            if ( c1.LogicalPath.ToUpperInvariant() != c2.LogicalPath.ToUpperInvariant() )
                return false;

            if ( c1.ComponentName.ToUpperInvariant() != c2.ComponentName.ToUpperInvariant() )
                return false;

            return true;
        }


        /// <summary>
        /// Checks if two IComponentInstance instances point to the same item; i.e. instance IDs match, and so do the fields of the Component interface.
        /// </summary>
        /// <param name="c1">First component instance to be tested</param>
        /// <param name="c2">Second component instance to be tested</param>
        /// <returns>True if the component instances point to the same item, otherwise false</returns>
        public static bool InstancesAreSame( IComponentInstance c1, IComponentInstance c2 )
        {
            // The instance ID must match as well as the writer, path and name, so two instances of
            // one component are not the same.
            return ( ( c1.InstanceId == c2.InstanceId ) && AreSame( c1, c2 ) );
        }


        /// <summary>
        /// Checks if c1 is a child of c2
        /// </summary>
        /// <param name="c1">The component to check</param>
        /// <param name="c2">The component to check against</param>
        /// <returns>True if c1 is a child of c2, otherwise false</returns>
        public static bool IsChildOf( IComponent c1, IComponent c2 )
        {
            // Components of different writers are never related.
            if ( c1.WriterId != c2.WriterId )
                return false;

            // A component with an empty logical path is top-level, so it is never a child.
            if ( string.IsNullOrEmpty( c1.LogicalPath ) )
                return false;

            // This is the full path of c2. With path "A" and name "B" it is "A\B". With an empty
            // path it is just "B".
            var acFullPath =
                ( string.IsNullOrEmpty( c2.LogicalPath ) ? "" :
                c2.LogicalPath + "\\" ) +
                c2.ComponentName;

            // Only a direct child matches: c1's logical path must equal c2's full path exactly,
            // ignoring case.
            return ( c1.LogicalPath.ToUpperInvariant() == acFullPath.ToUpperInvariant() );
        }


        /// <summary>
        /// Checks if c1 is a subcomponent of c2
        /// </summary>
        /// <param name="c1">The component to check</param>
        /// <param name="c2">The component to check against</param>
        /// <returns>True if c1 is a subcomponent of c2, otherwise false</returns>
        public static bool IsSubcomponentOf( IComponent c1, IComponent c2 )
        {
            if ( c1.WriterId != c2.WriterId )
                return false;

            if ( string.IsNullOrEmpty( c1.LogicalPath ) )
                return false;

            var acFullPath =
                ( string.IsNullOrEmpty( c2.LogicalPath ) ? "" :
                c2.LogicalPath + "\\" ) +
                c2.ComponentName;

            // This is a prefix match, so deeper descendants count too. "A\B\C" is a subcomponent
            // of path "A", name "B".
            var sPath = c1.LogicalPath.ToUpperInvariant();
            var sFull = acFullPath.ToUpperInvariant();
            return ( sPath == sFull ) || sPath.StartsWith( sFull + "\\" );
        }


        /// <summary>
        /// Topologically compares IComponents based on their paths
        /// </summary>
        /// <param name="c1">First component</param>
        /// <param name="c2">Second component</param>
        /// <returns><see cref="string.Compare"/> of the respective paths</returns>
        public static int TopologicalCompare( IComponent c1, IComponent c2 )
        {
            // Components are grouped by writer, then ordered by path within a writer. "A\B" sorts
            // before "a\C" because the compare ignores case.
            if ( c1.WriterId == c2.WriterId )
            {
                var acFullPath1 = c1.LogicalPath + "\\" + c1.ComponentName;
                var acFullPath2 = c2.LogicalPath + "\\" + c2.ComponentName;
                return string.Compare( acFullPath1, acFullPath2, true );
            }
            else
                return string.Compare( c1.WriterId.ToString(), c2.WriterId.ToString(), true );
        }


        /// <summary>
        /// Produces predefined set of Writer ID, Logical Path, and Component Name for an <see cref="IComponent"/>.
        /// </summary>
        /// <param name="c">The component.</param>
        /// <returns>PrettyPrinter with the fields.</returns>
        public static PrettyPrinter PrettyPrint( IComponent c )
        {
            return PrettyPrinter.FormatLine( "Writer id: {0}", c.WriterId )
                + PrettyPrinter.FormatLine( "Logical path: {0}", c.LogicalPath )
                + PrettyPrinter.FormatLine( "Component name: {0}", c.ComponentName );
        }


        /// <summary>
        /// Returns human-friendly component name with its logical path in a form of a single string.
        /// Note: this is NOT pretty printable in multi-line form
        /// </summary>
        /// <param name="component">Component</param>
        /// <returns>Combined component info</returns>
        public static string GetHumanFriendlyComponentName( IComponentWithCaption component )
        {
            // The alternative text is not used in this single-line form.
            string sAltText;
            var sCompName = GetComponentNameFormatted( component, out sAltText );
            // Trailing backslashes are trimmed so the separator is never doubled. Path "Host\"
            // with name "VM" gives "Host\VM".
            return ( ( string.IsNullOrEmpty( component.LogicalPath ) ? "" : component.LogicalPath.TrimEnd( '\\' ) + "\\" ) + sCompName );
        }


        /// <summary>
        /// Returns human-friendly component name in short form,
        /// with the long form in <paramref name="altText"/>
        /// </summary>
        /// <param name="component">Component</param>
        /// <param name="altText">Component alternative name</param>
        /// <returns>Component name</returns>
        public static string GetComponentName( IComponentWithCaption component, out string altText )
        {
            // A caption shorter than 50 characters is shown, with the raw name as the alternative.
            // Otherwise the raw name is shown, and the caption, possibly null or empty, becomes
            // the alternative.
            if ( ( !string.IsNullOrEmpty( component.Caption ) ) && ( component.Caption.Length < 50 ) )
            {
                altText = component.ComponentName;
                return component.Caption;
            }
            else
            {
                altText = component.Caption;
                return component.ComponentName;
            }
        }

        /// <summary>
        /// True only for Hyper-V writer components whose name parses as a GUID.
        /// </summary>
        public static bool IsHyperVGuest( IComponent component )
        {
            if ( component.WriterId != HyperVGuid ) return false;
            var componentName = component.ComponentName;
            if ( string.IsNullOrWhiteSpace( componentName ) ) return false;
            var bValidGuid = false;
            Guid g;
            if( Guid.TryParse( componentName, out g ) ) bValidGuid = true;
            return bValidGuid;
        }


        /// <summary>
        /// Applies bugfixes for some Microsoft VSS writers
        /// </summary>
        /// <param name="component">Component to fix</param>
        /// <param name="altText">Component alternative name</param>
        /// <returns>Processed component full name</returns>
        public static string GetComponentNameFormatted( IComponentWithCaption component, out string altText )
        {
            // generic (non hyper-v)
            if ( component.WriterId != HyperVGuid )
                return GetComponentName( component, out altText );
                
            // The Hyper-V path reads Caption without a null check, so Hyper-V components are
            // expected to carry a caption.
            var s = component.Caption;
            altText = component.ComponentName;
            // The guest name is the caption text after the last backslash. A caption with no
            // backslash falls back to generic naming below.
            var i = component.Caption.LastIndexOf( '\\' );
            if ( ( i >= 0 ) && ( i + 1 <= component.Caption.Length ) )
            {
                s = component.Caption.Substring( i + 1 ); // guest name (primary display name)
                // Guest names longer than 50 characters are cut to 47 characters plus "...", which
                // is 50 in all. The full name is moved to the front of the alternative text.
                if ( s.Length > 50 ) { altText = s + "\n" + altText;  s = s.Substring( 0, 47 ) + "..."; }

                // see if its offline backup
                var bOffline = component.Caption.Contains( "Saved State" ) || component.Caption.Contains( @"Offline\" );
                // Offline is inferred from the caption text alone, by the substrings "Saved State"
                // or "Offline\".
                var sDisplayType = bOffline ? lsOfflineBackup : lsOnlineBackup;

                // add hyper-v snapshot names too, sometimes ... crazy guid by itself doesn't mean much.
                var separatorIndex = component.ComponentName.LastIndexOf( " - " );
                if ( separatorIndex >= 0 )
                {
                    var sSnapshot = component.ComponentName.Substring( separatorIndex + 3 ); // snapshot name
                    // A suffix after the last " - " in the component name is appended only when it
                    // is exactly 3 characters. "x - abc" adds " - abc".
                    if ( sSnapshot.Length == 3 ) // only 3 letter snapshot names
                        s = s + " - " + sSnapshot;
                }

                var sTags = "";

                // Hyper-V specific
                var c = component as WriterMetadata.Component;
                // Only WriterMetadata.Component carries the replica and network-share flags. Other
                // implementations get no tags or warnings.
                if( c != null )
                {
                    // Check for replica
                    if ( c.IsHyperVReplica )
                    {
                        sTags = lsReplicaTag + ", ";
                        // The replica warning is added only for offline backups. The replica tag
                        // is shown either way.
                        if ( bOffline ) altText = altText + "\n" + lsReplicaBackupWarning;
                    }

                    if( c.IsOnNetworkShare )
                    {
                        sTags = sTags + lsHyperVOverSMB3Tag + ", ";
                        // The SMB warning is always appended for share-backed guests.
                        altText = altText + "\n" + lsHyperVOverSMB3Warning;
                    }
                }
                    
                // Tags come first and each ends in ", ". This gives, for example, "VM (Replica,
                // SMB, Offline Backup)" or "VM (Online Backup)".
                s = s + " (" + sTags + sDisplayType + ")"; // display name (shows whether the Hyper-V VM backup is of the online type)
            }
            else
                return GetComponentName( component, out altText ); // no guest name in caption
            return s;
        }
    }
}
