/*
 * Holds a serializable pair of a region code and its display name, with setters visible only to
 * subclasses. A shared Empty instance stands for "no region", and IsEmpty identifies it by
 * reference.
 */
using WelmeVio.Settings;
using System;

namespace WelmeVio.BA.CloudCity.Destinations
{
    [Serializable]
    public class CloudRegion
    {
        [SettingAttribute]
        private string code;

        [SettingAttribute]
        private string name;

        public CloudRegion(string code, string name)
        {
            Code = code;
            Name = name;
        }

        public string Code
        {
            get
            {
                return this.code;
            }
            protected set
            {
                this.code = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            protected set
            {
                this.name = value;
            }
        }

        #region Empty property

        /// <summary>
        /// Gets the empty instance of CloudRegion
        /// </summary>
        public static CloudRegion Empty
        {
            get { return _empty; }
        }

        /// <summary>
        /// One instance shared by every caller of Empty. It is marked NonSettingAttribute, so it is
        /// not persisted as a setting.
        /// </summary>
        [NonSettingAttribute]
        static CloudRegion _empty = new CloudRegion("", "");

        /// <summary>
        /// Returns if this object is the empty instance or not
        /// </summary>
        public bool IsEmpty
        {
            // The check is by reference, so a separately built CloudRegion with the same code and
            // name is not treated as empty.
            get { return this == _empty; }
        }

        #endregion
    }
}
