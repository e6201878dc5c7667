/*
 * Declares three marker attributes that store no values. Two target fields and derive from
 * MemberSettingAttribute with MemberSettingType.None. One targets classes and derives directly
 * from Attribute.
 */
using System;

using WelmeVio.Settings;

namespace WelmeVio.Globalization {
    [AttributeUsage(
        AttributeTargets.Field,
        AllowMultiple = false,
        Inherited = true
    )]
    public class IgnoreLocalizedSettingAttribute : MemberSettingAttribute {
        /// <summary>
        /// Passes MemberSettingType.None, the same setting type that the other field attribute
        /// gives its base.
        /// </summary>
        public IgnoreLocalizedSettingAttribute() :
            base(MemberSettingType.None) { }
    }

    /// <summary>
    /// Unlike the two field attributes, this one derives directly from Attribute and so carries no
    /// MemberSettingType.
    /// </summary>
    [Serializable]
    [AttributeUsage(
        AttributeTargets.Class,
        AllowMultiple = false,
        Inherited = true
    )]
    public class IgnoreLocalizedSettingsAttribute : Attribute { }

    [AttributeUsage(
        AttributeTargets.Field,
        AllowMultiple = false,
        Inherited = true
    )]
    public class IgnoreTargetedLocalizedSettingAttribute : MemberSettingAttribute {
        /// <summary>
        /// Every overload passes MemberSettingType.None to the base, whatever form of target it is
        /// given.
        /// </summary>
        public IgnoreTargetedLocalizedSettingAttribute(params string[] names) :
            base(MemberSettingType.None) { }

        public IgnoreTargetedLocalizedSettingAttribute(int index,
            params string[] names) : base(MemberSettingType.None) { }

        public IgnoreTargetedLocalizedSettingAttribute(string targetProperty, int targetIndex) :
            base(MemberSettingType.None) { }

        public IgnoreTargetedLocalizedSettingAttribute(string targetControl,
                string targetProperty, int targetIndex)
            : base(MemberSettingType.None) { }
    }
}
