/*
 * A file notification target that pairs a path with a file type. Equality needs an exact,
 * case-sensitive path match and the same type. Hashing uses only the path, which keeps it
 * consistent with Equals. The == and != operators compare by value and accept null on either side.
 */
using System;
using System.Runtime.Serialization;

namespace WelmeVio.BA.GlobalSelections.File
{
    [Serializable()]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Email)]
    public class FileNotificationDestination : WelmeVio.Settings.SettingsBase
    {
        [WelmeVio.Settings.Setting]
        private FileNotificationType fileType;

        [WelmeVio.Settings.Setting]
        private string path;

        public FileNotificationDestination(string address, FileNotificationType fileType)
        {
            this.fileType = fileType;
            this.path = address;
        }

        public FileNotificationDestination(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public FileNotificationType FileType
        {
            get { return fileType; }
        }

        public string Address
        {
            get { return path; }
        }

        public override string ToString()
        { return path; }

        public override bool Equals(object obj)
        {
            FileNotificationDestination fa = obj as FileNotificationDestination;
            // This == is the overloaded operator, which handles null without calling Equals.
            if (fa == null)
            {
                return false;
            }
            return this.Equals(fa);
        }

        /// <summary>
        /// The argument must not be null, because its Address is read directly.
        /// </summary>
        public bool Equals(FileNotificationDestination fa)
        {
            if (fa.Address != this.Address)
            {
                return false;
            }
            if (fa.fileType != this.FileType)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        { 
            // Equal destinations share a path, so they also share this hash.
            return this.Address.GetHashCode(); 
        }

        public static bool operator ==(FileNotificationDestination a, FileNotificationDestination b)
        {
            // This covers the same instance and also both sides being null.
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            // The casts to object keep these checks from calling this operator again.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(FileNotificationDestination a, FileNotificationDestination b)
        { 
            return !(a == b); 
        }
    }
}
