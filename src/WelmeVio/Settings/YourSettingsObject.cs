/*
 * Defines attributes that tag fields, enum members and classes for the settings code, plus a
 * serializable holder pairing a key list with a raw hashtable. The encryption markers pass
 * MemberSettingType.Normal to their base, while the non-setting marker passes
 * MemberSettingType.None. Each encryption marker has a static reflection check for its presence on
 * a field. The Obsolete variants derive from the attribute they extend, so a lookup for the base
 * attribute type also finds them.
 */
using System;
using System.Collections;
using System.Reflection;

namespace WelmeVio.Settings {
	#region Attributes
	[AttributeUsage(AttributeTargets.Field|AttributeTargets.Enum, AllowMultiple=false, Inherited=true)]
	public class EncryptedSettingAttribute: MemberSettingAttribute {
		public EncryptedSettingAttribute(): base( MemberSettingType.Normal ) {
		}

		/// <summary>
		/// True when the field carries this attribute or a subclass, since GetCustomAttributes also
		/// matches derived attribute types. EncryptedHiddenSettingAttribute does not derive from
		/// this class, so a field marked only hidden-encrypted gives false here.
		/// </summary>
		public static bool IsEncryptedSetting( FieldInfo fieldInfo ) {
			Object[] attribs	= fieldInfo.GetCustomAttributes( typeof(EncryptedSettingAttribute), true );
			return (attribs.Length != 0);
		}
	}

	[AttributeUsage(AttributeTargets.Field|AttributeTargets.Enum, AllowMultiple=false, Inherited=true)]
	public class EncryptedHiddenSettingAttribute: MemberSettingAttribute {
		public EncryptedHiddenSettingAttribute(): base( MemberSettingType.Normal ) {
		}

		/// <summary>
		/// Same check for the hidden marker; a field with ObsoleteEncryptedHiddenSettingAttribute
		/// also gives true, because that class derives from this one.
		/// </summary>
		public static bool IsEncryptedSetting	( FieldInfo fieldInfo ) {
			Object[] attribs	= fieldInfo.GetCustomAttributes( typeof(EncryptedHiddenSettingAttribute), true );
			return (attribs.Length != 0);
		}
	}

	[AttributeUsage(AttributeTargets.Field|AttributeTargets.Enum, AllowMultiple=false, Inherited=true)]
	public class ObsoleteEncryptedHiddenSettingAttribute: EncryptedHiddenSettingAttribute {
		/// <summary>
		/// The implicit base call runs the parameterless base constructor, so this marker also
		/// passes MemberSettingType.Normal.
		/// </summary>
		public ObsoleteEncryptedHiddenSettingAttribute() {}
	}
	#endregion
	#region SettingContextAttribute
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Enum|AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
	public class SettingContextAttribute: Attribute {
		public readonly string		Description;		// Can be null
		public readonly string		ImageFilename;		// Can be null

		/// <summary>
		/// Both shorter constructors delegate to the two-argument one, leaving each omitted value
		/// null.
		/// </summary>
		public							SettingContextAttribute					() : this( null, null ) {
		}

		public							SettingContextAttribute					( string description ) : this( description, null ) {
		}

		public							SettingContextAttribute					( string description, string imageFilename ) {
			Description	= description;
			ImageFilename	= imageFilename;
		}
	}
	#endregion
	#region KeysAndRawSectionData
	[Serializable]
	public class KeysAndRawSectionData {
		public readonly string[]	Keys;
		public readonly Hashtable	RawSectionData;

		/// <summary>
		/// Stores both references as given, without null checks.
		/// </summary>
		public							KeysAndRawSectionData						( string[] keys, Hashtable rawSectionData ) {
			Keys				= keys;
			RawSectionData	= rawSectionData;
		}
	}
	#endregion
	#region NonSettingAttribute
	/// <summary>
	/// Fields with this attribute are not part of the settings.
	/// <para/>With this you can shorten the delcared type definitions eg.:
	/// <para/>enum Clean2MSFlags {ScanInterval, RemovalDate}
	/// <para/>instead of
	/// <para/>enum Clean2MSFlags {[NonSetting]None=0,[SettingContext("ScanInterval","scaninterval.jpg")]ScanInterval,[SettingContext("RemovalDate","removaldate.jpg")]RemovalDate}
	/// </summary>
	[AttributeUsage(AttributeTargets.Field|AttributeTargets.Enum, AllowMultiple=false, Inherited=true)]
	public class NonSettingAttribute: MemberSettingAttribute {
		public NonSettingAttribute() : base( MemberSettingType.None ) {}
	}
	#endregion

	#region SettingAttribute
	[AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
	public class ObsoleteSettingAttribute: SettingAttribute {
		/// <summary>
		/// Both constructors forward unchanged to the matching SettingAttribute constructors.
		/// </summary>
		public ObsoleteSettingAttribute(			) : base(						) {}
		public ObsoleteSettingAttribute( FieldSectionType sectionType ): base( sectionType ) {}
	}
	#endregion
	#region StaticSettingAttribute
	[AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=true)]
	public class ObsoleteStaticSettingAttribute: StaticSettingAttribute {
		/// <summary>
		/// Forwards to the parameterless StaticSettingAttribute constructor.
		/// </summary>
		public ObsoleteStaticSettingAttribute(	) : base() {}
	}
	#endregion
}
