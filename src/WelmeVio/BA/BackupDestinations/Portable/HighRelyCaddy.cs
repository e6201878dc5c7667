/*
 * Models a portable medium whose identity is a CaddyId, a pair of a ScheduleInstanceMajorType and
 * an integer minor id. Equality and hashing of HighRelyCaddy delegate to that id, so the label
 * plays no part. CaddyId writes itself as "Major_Minor", and Parse reads that form back, accepting
 * the major part either as an enum name or as a number.
 */
namespace WelmeVio.BA.BackupDestinations.Portable
{
    using System;
    using Settings;
    using WelmeVio.BA.BackupSchemes;
    using System.Runtime.Serialization;

    [Serializable]
    [ClassSetting(ClassSectionType.CurrentAndStatic)]
    public class HighRelyCaddy : PortableMedium
    {
        /// <summary>
        /// Marked as a setting so it is persisted with the medium; the serialization constructor
        /// does not assign it itself.
        /// </summary>
        [Setting] 
        protected CaddyId caddyId;

        public CaddyId CaddyId
        {
            get
            {
                return caddyId;
            }
        }

        /// <summary>
        /// The label goes to the base medium, while the identity is built from the two ids; for
        /// example, minor id 2 gives a CaddyId whose text ends in "_2".
        /// </summary>
        public HighRelyCaddy(string label, ScheduleInstanceMajorType majorId, int minorId)
            : base(label)
        {
            this.caddyId = new CaddyId(majorId, minorId);
        }

        /// <summary>
        /// Loads the static settings for this type once, before the type is first used.
        /// </summary>
        static HighRelyCaddy()
        {
            StaticSettings.Load(typeof(HighRelyCaddy));
        }

        public HighRelyCaddy(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// A null argument or a non-caddy returns false. Otherwise two caddies are equal exactly
        /// when their CaddyIds are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is HighRelyCaddy))
            {
                return false;
            }
            
            HighRelyCaddy compared = obj as HighRelyCaddy;

            return object.Equals(CaddyId, compared.CaddyId);
        }

        /// <summary>
        /// The hash follows CaddyId so that equal caddies hash alike; it falls back to the base
        /// hash only when the id is null.
        /// </summary>
        public override int GetHashCode()
        {
            if (CaddyId != null)
            {
                return CaddyId.GetHashCode();
            }
            else
            {
                return base.GetHashCode();
            }
        }
    }

    /// <summary>
    /// An immutable representation of a specific caddy, made of its frequency major id and his minor instance id.
    /// </summary>
    [Serializable]
    public class CaddyId
    {
        public readonly ScheduleInstanceMajorType MajorId;
        public readonly int MinorId;

        public CaddyId(ScheduleInstanceMajorType majorId, int minorId)
        {
            this.MajorId = majorId;
            this.MinorId = minorId;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is CaddyId))
            {
                return false;
            }

            CaddyId compared = obj as CaddyId;

            // A null or non-CaddyId argument has already been rejected by the type check, so the
            // cast result is non-null here.
            return MajorId == compared.MajorId && MinorId == compared.MinorId;
        }

        public override int GetHashCode()
        {
            // Padding each part to 20 characters fixes the boundary between the two parts. Equal
            // fields produce equal strings, which keeps the hash consistent with Equals.
            return (MajorId.ToString().PadLeft(20) + MinorId.ToString().PadLeft(20)).GetHashCode();
        }

        public override string ToString()
        {
            // This is the format that Parse expects; the major part is the enum's ToString, which
            // gives the name for defined values.
            return MajorId.ToString() + "_" + MinorId.ToString();
        }

        public static CaddyId Parse(string s)
        {
            // Exactly one underscore is required: "X_3" gives two parts, while "X_3_1" gives three
            // and is rejected.
            string[] parts = s.Split('_');
            if (parts.Length != 2)
            {
                throw new ArgumentException("Couldn't Parse CaddyId", "s");
            }

            int majorId;
            ScheduleInstanceMajorType majorIdEnum;
            // For a numeric major part, the number must be a defined enum value; an undefined
            // number throws instead of producing an out-of-range enum.
            if (int.TryParse(parts[0], out majorId))
            {
                if (!Enum.IsDefined(typeof(ScheduleInstanceMajorType), majorId))
                {
                    throw new ArgumentException("Couldn't Parse CaddyId", "s");
                }

                majorIdEnum = (ScheduleInstanceMajorType)Enum.ToObject(typeof(ScheduleInstanceMajorType), majorId);
            }
            else if (!Enum.TryParse(parts[0], out majorIdEnum) || !Enum.IsDefined(typeof(ScheduleInstanceMajorType), majorIdEnum))
            {
                // Name form: IsDefined rejects any parsed value that the enum does not define.
                throw new ArgumentException("Couldn't Parse CaddyId", "s");
            }

            int minorId;
            // Any int is accepted as the minor id, including negative values.
            if (!int.TryParse(parts[1], out minorId))
            {
                throw new ArgumentException("Couldn't Parse CaddyId", "s");
            }

            return new CaddyId(majorIdEnum, minorId);
        }
    }
}
