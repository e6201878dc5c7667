/*
 * Attribute that carries a DetailLevel value. Both the parameterless constructor and the shared
 * NoDetail instance start at DetailLevel.None.
 */
using System;
using System.Xml.Serialization;

namespace WelmeVio.Serialization
{
    public class DetailLevelAttribute : Attribute
    {
        private DetailLevel detailLevel;

        public DetailLevel DetailLevel
        {
            get { return detailLevel; }
            set { detailLevel = value; }
        }

        public DetailLevelAttribute()
        {
            this.DetailLevel = DetailLevel.None;
        }

        public DetailLevelAttribute(DetailLevel detailLevel)
        {
            this.DetailLevel = detailLevel;
        }

        /// <summary>
        /// One instance shared by every user. DetailLevel has a public setter, so changing it on
        /// NoDetail changes it for all of them.
        /// </summary>
        public static readonly DetailLevelAttribute NoDetail = new DetailLevelAttribute (DetailLevel.None);
    }
}
