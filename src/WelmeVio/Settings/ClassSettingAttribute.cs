using System;

using WelmeVio.Serialization.Stores;

namespace WelmeVio.Settings
{
	/// <summary>
	/// Marks a class whose setting fields are saved and loaded: how it is sectioned, which store
	/// keeps it and the store's subdirectory for its sections.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=false, Inherited=true)]
	public class ClassSettingAttribute : Attribute
	{
		/// <summary>
		/// Put between the class part and the key part of a keyed section's name.
		/// </summary>
		public const string KeySectionNameSuffix = "_Key";

		public readonly ClassSectionType SectionType;
		public readonly StoreType StoreType;
		/// <summary>
		/// Where the store keeps the class's sections; null means the store's default place.
		/// </summary>
		public readonly string Subdirectory;
		/// <summary>
		/// Whether the class's sections are meant to be shared rather than kept for this machine
		/// only; the stores keep every section on this machine either way.
		/// </summary>
		public readonly bool Global;

		/// <summary>
		/// When a saved value is null, the field keeps the value it has instead.
		/// </summary>
		public bool AutoUpdateWhenNull { get; set; }

		/// <summary>
		/// When the class's section is not saved yet, loading saves the current values as its
		/// section.
		/// </summary>
		public bool AutoCreateWhenMissing { get; set; }

		public ClassSettingAttribute() : this(ClassSectionType.SingleOrContained)
		{
		}

		public ClassSettingAttribute(ClassSectionType section) : this(section, StoreType.Default, null, true)
		{
		}

		public ClassSettingAttribute(ClassSectionType section, StoreType storeType) : this(section, storeType, null, true)
		{
		}

		public ClassSettingAttribute(ClassSectionType section, StoreType storeType, string subdirectory) : this(section, storeType, subdirectory, true)
		{
		}

		public ClassSettingAttribute(ClassSectionType section, StoreType storeType, string subdirectory, bool Global)
		{
			SectionType = section;
			StoreType = storeType;
			Subdirectory = subdirectory;
			this.Global = Global;
		}

		public static ClassSettingAttribute GetAttribute(Type type)
		{
			object[] attribs = type.GetCustomAttributes(typeof(ClassSettingAttribute), true);
			return attribs.Length == 0 ? null : (ClassSettingAttribute)attribs[0];
		}

		/// <summary>
		/// True for a class (or a class derived from one) that carries ClassSettingAttribute.
		/// </summary>
		public static bool IsSettingType(Type type)
		{
			return type != null && type.IsDefined(typeof(ClassSettingAttribute), true);
		}
	}
}
