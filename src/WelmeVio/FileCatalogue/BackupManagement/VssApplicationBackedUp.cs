/*
 * Serializable record of a VSS writer in a backup: its id, its name and whether it is a system
 * state writer. Two records are equal only when all three fields match. The hash uses WriterId
 * alone, which keeps equal records hashing alike.
 */
using System;

namespace WelmeVio.FileCatalogue.BackupManagement
{
    [Serializable]
    public class VssApplicationBackedUp : IEquatable<VssApplicationBackedUp>
    {
        /// <summary>
        /// Public mutable fields; changing WriterId on a record held in a hash set or dictionary
        /// changes its hash.
        /// </summary>
        public Guid WriterId;
        public string WriterName;
        public bool IsSystemStateWriter;

        public VssApplicationBackedUp(Guid writerId, string name, bool isSystemStateWriter)
        {
            WriterId = writerId;
            WriterName = name;
            IsSystemStateWriter = isSystemStateWriter;
        }

        public bool Equals(VssApplicationBackedUp other)
        {
            if (other == null)
            {
                return false;
            }
            // For example, the same id with a different name is not equal, but both records land
            // in the same hash bucket.
            if (WriterId == other.WriterId && WriterName == other.WriterName && IsSystemStateWriter == other.IsSystemStateWriter)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            VssApplicationBackedUp objAsVssAppUpdate = obj as VssApplicationBackedUp;
            if (objAsVssAppUpdate == null)
            {
                return false;
            }
            else
            {
                return Equals(objAsVssAppUpdate);
            }
        }

        public override int GetHashCode()
        {
            return WriterId.GetHashCode();
        }

        public static bool operator ==(VssApplicationBackedUp app1, VssApplicationBackedUp app2)
        {
            // The casts to object avoid calling this operator recursively; both null gives true,
            // and one null gives false.
            if (((object)app1 == null) || ((object)app2 == null))
            {
                return Object.Equals(app1, app2);
            }

            return app1.Equals(app2);
        }

        public static bool operator !=(VssApplicationBackedUp app1, VssApplicationBackedUp app2)
        {
            // Here == resolves to the overload above, which handles null through object casts, so
            // no recursion occurs.
            if (app1 == null || app2 == null)
            {
                return !Object.Equals(app1, app2);
            }
            return !(app1.Equals(app2));
        }
    }
}
