using System;

using WelmeVio.Settings;

namespace WelmeVio.Globalization
{
	/// <summary>
	/// Marks a static string as the localized text of a member of a control: Names is the path
	/// from the control (its fields and properties) to the member set, and Index, when not -1,
	/// the element of that member (a list or array) set.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
	public class TargetedLocalizedSettingAttribute : MemberSettingAttribute
	{
		public readonly string[] Names;
		public readonly int Index;

		public TargetedLocalizedSettingAttribute(params string[] names) : this(-1, names)
		{
		}

		public TargetedLocalizedSettingAttribute(int index, params string[] names) : base(MemberSettingType.TargetedLocalized)
		{
			Names = names;
			Index = index;
		}

		public TargetedLocalizedSettingAttribute(string targetProperty, int targetIndex) : this(targetIndex, targetProperty)
		{
		}

		public TargetedLocalizedSettingAttribute(string targetControl, string targetProperty, int targetIndex) : this(targetIndex, targetControl, targetProperty)
		{
		}
	}
}
