/*
 * Wraps a machine id as a site identifier whose text form is "S-" followed by the machine id, and
 * parses that form, the literal localsite, or an empty value back from DTO fields. A localhost
 * machine id maps to the shared Localsite value. Equality, hashing and ordering all compare only
 * the wrapped machine id. The extension methods let sites and DTOs give their site id directly.
 */
using System;
using System.Linq;
using WelmeVio.Functional;
using WelmeVio.BA.WebServices.Api;

namespace WelmeVio.BA.WebServices
{
    public struct SiteId : IEquatable<SiteId>, IComparable<SiteId>, IComparable
    {
        static readonly string Prefix = "S-";
        static readonly string localsite = "localsite";

        MachineId machineId;
        private SiteId(MachineId machineId)
        {
            this.machineId = machineId;
        }

        /// <summary>
        /// Null or empty gives Nothing, "localsite" gives Localsite, and any other text without the
        /// prefix gives Nothing. For "S-abc", the remainder "abc" is parsed with
        /// MachineId.UnsafeFromString, and errors from that call are not caught here.
        /// </summary>
        internal static Maybe<SiteId> TryFromString(string s)
        {
            if (string.IsNullOrEmpty(s)) {
                return Maybe<SiteId>.Nothing;
            }
            else if (s == localsite) {
                return Localsite;
            }
            else if (s.StartsWith(Prefix)) {
                return (Maybe<SiteId>)FromMachineId(WelmeVio.BA.WebServices.MachineId.UnsafeFromString(s.Substring(Prefix.Length)));
            }
            return Maybe<SiteId>.Nothing;
        }

        /// <summary>
        /// Throws ArgumentException when TryFromString gives Nothing.
        /// </summary>
        internal static SiteId UnsafeFromString(string s)
        {
            foreach (var mid in TryFromString(s)) {
                return mid;
            }
            throw new ArgumentException("SiteId: incorrect format");
        }

        /// <summary>
        /// Any localhost id collapses to Localsite, so all localhost forms compare equal.
        /// </summary>
        public static SiteId FromMachineId(MachineId m)
        {
            if (m.IsLocalhost()) {
                return Localsite;
            } else {
                return new SiteId(m); 
            }
        }

        public static SiteId FromSite(SiteBase s)
        {
            return SiteId.UnsafeFromString(s.SiteId);      
        }

        public static Maybe<SiteId> TryFromSite(Site s)
        {
            return SiteId.TryFromString(s.SiteId);            
        }

        public static Maybe<SiteId> TryFromDto(IHasMachineId dto)
        {
            return TryFromString(dto.MachineId);
        }

        public static Maybe<SiteId> TryFromMachines(Machines dto)
        {
            return TryFromString(dto.SiteId);
        }

        public static Maybe<SiteId> TryFromMachine(MachineBase dto)
        {
            return TryFromString(dto.SiteId);
        }

        public MachineId MachineId
        {
            get { return machineId; }
        }

        /// <summary>
        /// Localsite prints as "S-" plus localhost's text, not "localsite"; parsing that string
        /// takes the prefix branch, and FromMachineId maps it back to Localsite.
        /// </summary>
        public override string ToString()
        {
            return Prefix + machineId.ToString();
        }

        public static implicit operator string(SiteId siteId)
        {
            return siteId.ToString();
        }        

        public bool IsLocalsite()
        {
            return machineId.IsLocalhost();
        }

        /* Our site id
         */
        static Lazy<SiteId> _thisSiteId = MachineId._thisMachineId.Select(mid => new SiteId(mid));
        /// <summary>
        /// Built on first use from the lazily computed id of this machine.
        /// </summary>
        public static SiteId ThisSiteId
        {
            get
            {
                return _thisSiteId.Value;
            }
        }

        /// <summary>
        /// True for Localsite or for the site wrapping this machine's own id.
        /// </summary>
        public bool IsThisSite()
        {
            return IsLocalsite() || this == ThisSiteId;
        }

        public static readonly SiteId Localsite = new SiteId(MachineId.Localhost);

        public bool Equals(SiteId other)
        {
            return machineId == other.machineId;
        }

        public override bool Equals(object obj)
        {
            // Null and values that aren't a SiteId compare unequal.
            return (obj != null && obj is SiteId && Equals((SiteId)obj));
        }

        public static bool operator ==(SiteId a, SiteId b) { return a.Equals(b); }
        public static bool operator !=(SiteId a, SiteId b) { return !a.Equals(b); }

        public override int GetHashCode()
        {
            return machineId.GetHashCode();
        }

        public int CompareTo(SiteId other)
        {
            return machineId.CompareTo(other.machineId);
        }

        int IComparable.CompareTo(object other)
        {
            // Comparing with a non-SiteId, including null, throws ArgumentException.
            if (!(other is SiteId)) {
                throw new ArgumentException("SiteId.CompareTo: object is not SiteId");
            }
            return CompareTo((SiteId)other);
        }

    }

    public static class SiteIdExtensions
    {
        public static SiteId GetSiteId(this Site site)
        {
            return SiteId.FromSite(site);
        }

        /// <summary>
        /// Reads the site from the DTO's MachineId field, so only values in site form or
        /// "localsite" give a result.
        /// </summary>
        public static Maybe<SiteId> TryGetSiteId(this IHasMachineId dto) {
            return SiteId.TryFromDto(dto);
        }
    }
}
