using System;

using WelmeVio.Settings;

namespace WelmeVio.Globalization
{
	/// <summary>
	/// Marks a static string that a translation may give but need not: it loads like a localized
	/// setting, and a language that leaves it out keeps the text in the code.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field|AttributeTargets.Enum, AllowMultiple=false, Inherited=true)]
	public class OptionallyLocalizedSettingAttribute : MemberSettingAttribute
	{
		public OptionallyLocalizedSettingAttribute() : base(MemberSettingType.Localized)
		{
		}
	}
}
