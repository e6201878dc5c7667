/*
 * Marks a field or enum, at most once and inheritably, as a member setting of the Localized type.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.Globalization
{
	[AttributeUsage(
		AttributeTargets.Field |
		AttributeTargets.Enum,
		AllowMultiple=false,
		Inherited=true
		)]
	public class LocalizedSettingAttribute : MemberSettingAttribute
	{
		public LocalizedSettingAttribute()
			: base(MemberSettingType.Localized)
		{

		}
	}
}
