using System;

namespace WelmeVio.Settings
{
	/// <summary>
	/// Marks an instance field as a setting saved and loaded with its object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field|AttributeTargets.Enum, AllowMultiple=false, Inherited=true)]
	public class SettingAttribute : MemberSettingAttribute
	{
		/// <summary>
		/// Whether a contained settings object is written inside its parent's section or in a
		/// section of its own that the parent refers to.
		/// </summary>
		public readonly FieldSectionType SectionType;

		/// <summary>
		/// The name the value is saved under; null or empty keeps the field's own name.
		/// </summary>
		public readonly string Name;

		/// <summary>
		/// The setting is only written when its value differs from the type's default.
		/// </summary>
		public readonly bool SkipDefault;

		public SettingAttribute() : this(MemberSettingType.Normal)
		{
		}

		public SettingAttribute(FieldSectionType sectionType) : this(MemberSettingType.Normal)
		{
			SectionType = sectionType;
		}

		public SettingAttribute(string name) : this(MemberSettingType.Normal)
		{
			Name = name;
		}

		public SettingAttribute(bool skipDefault) : this(MemberSettingType.Normal)
		{
			SkipDefault = skipDefault;
		}

		protected SettingAttribute(MemberSettingType settingType) : base(settingType)
		{
			SectionType = FieldSectionType.Internal;
		}
	}

	/// <summary>
	/// Marks a field whose value tells objects of one settings class apart: the saved section of
	/// each object is named after its class and its key values.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
	public class KeySettingAttribute : SettingAttribute
	{
		public KeySettingAttribute() : base(MemberSettingType.Key)
		{
		}

		/// <summary>
		/// The keys of the objects of type that have a section saved.
		/// </summary>
		public static string[] GetAllKeysForSavedSections(Type type)
		{
			string[] sectionNames = SettingsBase.FindStoredSections(SettingsSerializer.GetSectionName(type, "*"));
			return ToKeys(type, sectionNames);
		}

		/// <summary>
		/// The keys of the objects of type that have a section saved, with the sections' data
		/// (section name to XML) to load the objects from.
		/// </summary>
		public static KeysAndRawSectionData GetAllKeysAndDataForSavedSections(Type type)
		{
			KeysAndRawSectionData found = SettingsBase.FindStoredSectionsAndData(SettingsSerializer.GetSectionName(type, "*"));
			return new KeysAndRawSectionData(ToKeys(type, found.Keys), found.RawSectionData);
		}

		static string[] ToKeys(Type type, string[] sectionNames)
		{
			System.Collections.Generic.List<string> keys = new System.Collections.Generic.List<string>();
			foreach (string sectionName in sectionNames)
			{
				string key = SettingsSerializer.GetKeyFromSectionName(type, sectionName);
				if (key != null)
					keys.Add(key);
			}
			return keys.ToArray();
		}
	}
}
