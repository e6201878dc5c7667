using System;

namespace WelmeVio.Settings
{
	/// <summary>
	/// Marks a field as a setting of the Static member setting type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field,AllowMultiple=false,Inherited=true)]
	public class StaticSettingAttribute : MemberSettingAttribute
	{
		public StaticSettingAttribute() : base(MemberSettingType.Static)
		{}
	}
}
