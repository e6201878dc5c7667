using System;
using System.Reflection;

namespace WelmeVio.Settings
{
	/// <summary>
	/// Base of every attribute that marks a field as a setting; the member-setting type says which
	/// kind of setting the field is (normal, key, static, localized, targeted localized or none).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field|AttributeTargets.Enum, AllowMultiple=false, Inherited=true)]
	public abstract class MemberSettingAttribute : Attribute
	{
		public readonly MemberSettingType SettingType;

		protected MemberSettingAttribute(MemberSettingType settingType)
		{
			SettingType = settingType;
		}

		/// <summary>
		/// The setting attribute of a member, or null when it has none.
		/// </summary>
		public static MemberSettingAttribute GetAttribute(MemberInfo member)
		{
			object[] attribs = member.GetCustomAttributes(typeof(MemberSettingAttribute), true);
			return attribs.Length == 0 ? null : (MemberSettingAttribute)attribs[0];
		}

		/// <summary>
		/// True when the member carries a setting attribute whose type matches one of the given
		/// flags; MemberSettingType.All matches every kind except None.
		/// </summary>
		public static bool IsSetting(MemberInfo member, MemberSettingType types)
		{
			MemberSettingAttribute attrib = GetAttribute(member);
			if (attrib == null || attrib.SettingType == MemberSettingType.None)
				return false;
			if ((types & MemberSettingType.All) != 0)
				return true;
			return (attrib.SettingType & types) != 0;
		}
	}
}
