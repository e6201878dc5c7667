using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

using WelmeVio.Globalization;
using WelmeVio.Serialization;

namespace WelmeVio.Settings
{
	/// <summary>
	/// One setting field of a class, with the name it is saved under.
	/// </summary>
	public class SettingField
	{
		public readonly FieldInfo Field;
		public readonly string Name;
		public readonly MemberSettingAttribute Attribute;

		public SettingField(FieldInfo field, string name, MemberSettingAttribute attribute)
		{
			Field = field;
			Name = name;
			Attribute = attribute;
		}

		public bool Encrypted
		{
			get { return Attribute is EncryptedSettingAttribute || Attribute is EncryptedHiddenSettingAttribute; }
		}

		public bool IsKey
		{
			get { return Attribute is KeySettingAttribute; }
		}

		/// <summary>
		/// Obsolete settings are still read from saved sections but no longer written.
		/// </summary>
		public bool Obsolete
		{
			get { return Attribute is ObsoleteSettingAttribute || Attribute is ObsoleteEncryptedHiddenSettingAttribute || Attribute is ObsoleteStaticSettingAttribute; }
		}
	}

	/// <summary>
	/// Names the sections of settings objects and turns objects into section XML and back.
	/// A section is named after the class; a class with key settings adds the key suffix and its
	/// key values, so each object of it has its own section.
	/// </summary>
	public static class SettingsSerializer
	{
		static readonly Hashtable fieldCache = Hashtable.Synchronized(new Hashtable());

		#region Fields
		/// <summary>
		/// The setting fields of type for a set: instance settings (keys included) for All, Normal
		/// and Default; the type's own static settings for Static; its localized strings for
		/// Localized and TargetedLocalized.
		/// </summary>
		public static SettingField[] GetSettingFields(Type type, FieldSetType setType)
		{
			string cacheKey = type.AssemblyQualifiedName + "|" + (int)setType;
			SettingField[] fields = (SettingField[])fieldCache[cacheKey];
			if (fields == null)
			{
				fields = FindSettingFields(type, setType);
				fieldCache[cacheKey] = fields;
			}
			return fields;
		}

		static SettingField[] FindSettingFields(Type type, FieldSetType setType)
		{
			List<SettingField> fields = new List<SettingField>();
			Dictionary<string, bool> names = new Dictionary<string, bool>();
			bool statics = setType == FieldSetType.Static || setType == FieldSetType.Localized || setType == FieldSetType.TargetedLocalized;
			BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | (statics ? BindingFlags.Static : BindingFlags.Instance);

			for (Type t = type; t != null && t != typeof(object); t = statics ? null : t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(flags))
				{
					MemberSettingAttribute attrib = MemberSettingAttribute.GetAttribute(field);
					if (attrib == null || !InSet(attrib, setType))
						continue;
					string name = field.Name;
					SettingAttribute setting = attrib as SettingAttribute;
					if (setting != null && !string.IsNullOrEmpty(setting.Name))
						name = setting.Name;
					// A base class field hidden by a derived field of the same name is saved under
					// its class's name too.
					if (names.ContainsKey(name))
						name = t.Name + "+" + name;
					names[name] = true;
					fields.Add(new SettingField(field, name, attrib));
				}
			}
			return fields.ToArray();
		}

		static bool InSet(MemberSettingAttribute attrib, FieldSetType setType)
		{
			switch (setType)
			{
				case FieldSetType.Static:
					return attrib.SettingType == MemberSettingType.Static;
				case FieldSetType.Localized:
					return attrib.SettingType == MemberSettingType.Localized;
				case FieldSetType.TargetedLocalized:
					return attrib.SettingType == MemberSettingType.TargetedLocalized;
				default:
					return (attrib.SettingType & MemberSettingType.NormalAndKey) != 0;
			}
		}

		static SettingField[] Only(SettingField[] fields, string[] members, bool forWriting)
		{
			List<SettingField> result = new List<SettingField>();
			foreach (SettingField field in fields)
			{
				if (forWriting && field.Obsolete)
					continue;
				if (members != null && Array.IndexOf(members, field.Name) < 0 && Array.IndexOf(members, field.Field.Name) < 0)
					continue;
				result.Add(field);
			}
			return result.ToArray();
		}
		#endregion

		#region Section names
		/// <summary>
		/// The class part of a section name.
		/// </summary>
		public static string GetSectionTypeName(Type type)
		{
			return type.FullName;
		}

		/// <summary>
		/// The key of obj's section: for a settings object the one it reads, else its key values.
		/// </summary>
		public static string GetKey(object obj)
		{
			SettingsBase settings = obj as SettingsBase;
			if (settings == null)
				return GetFieldKey(obj);
			object key = settings.ReadSectionKey();
			return key == null ? null : Convert.ToString(key, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The key values of obj joined by dots, or null when its class has no key settings.
		/// </summary>
		public static string GetFieldKey(object obj)
		{
			List<string> parts = new List<string>();
			foreach (SettingField field in GetSettingFields(obj.GetType(), FieldSetType.Normal))
			{
				if (!field.IsKey)
					continue;
				object value = field.Field.GetValue(obj);
				parts.Add(value == null ? string.Empty : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
			}
			return parts.Count == 0 ? null : string.Join(".", parts.ToArray());
		}

		public static string GetSectionName(Type type, string key)
		{
			string typeName = GetSectionTypeName(type);
			return key == null ? typeName : typeName + ClassSettingAttribute.KeySectionNameSuffix + "." + key;
		}

		/// <summary>
		/// The name of the section obj is loaded from and saved to. Static and localized sets use
		/// the class's section; instance sets add the object's key.
		/// </summary>
		public static string GetLoadSectionName(object obj, FieldSetType setType)
		{
			Type type = obj as Type ?? obj.GetType();
			if (obj is Type || setType == FieldSetType.Static || setType == FieldSetType.Localized || setType == FieldSetType.TargetedLocalized)
				return GetSectionTypeName(type);
			return GetSectionName(type, GetKey(obj));
		}

		/// <summary>
		/// The name a section has in the store: the load name, except that the class's defaults
		/// and static settings are kept apart from its instance settings.
		/// </summary>
		public static string GetStoreSectionName(object obj, FieldSetType setType)
		{
			Type type = obj as Type ?? obj.GetType();
			if (setType == FieldSetType.Default)
				return GetSectionTypeName(type) + DefaultSectionNameSuffix;
			if (setType == FieldSetType.Static)
				return GetSectionTypeName(type) + StaticSectionNameSuffix;
			return GetLoadSectionName(obj, setType);
		}

		public const string DefaultSectionNameSuffix = "_Default";
		public const string StaticSectionNameSuffix = "_Static";

		/// <summary>
		/// The key part of a keyed section name of type, or null when the name is not one.
		/// </summary>
		public static string GetKeyFromSectionName(Type type, string sectionName)
		{
			string prefix = GetSectionTypeName(type) + ClassSettingAttribute.KeySectionNameSuffix + ".";
			if (!sectionName.StartsWith(prefix, StringComparison.Ordinal))
				return null;
			return sectionName.Substring(prefix.Length);
		}
		#endregion

		#region Saving and loading
		/// <summary>
		/// Writes the fields of obj (a settings object, or a Type for its static and localized
		/// sets) as section XML into sections under the section name, and returns the name.
		/// members, when given, limits the fields written.
		/// </summary>
		public static string SaveInstance(object obj, FieldSetType setType, string[] members, Hashtable sections)
		{
			Type type = obj as Type ?? obj.GetType();
			string sectionName = GetLoadSectionName(obj, setType);
			XmlDocument doc = new XmlDocument();
			XmlElement element = doc.CreateElement(SettingsXmlFormatter.EncodeName(sectionName));
			doc.AppendChild(element);
			SettingsXmlFormatter.WriteSettingFields(element, obj is Type ? null : obj, Only(GetSettingFields(type, setType), members, true));
			sections[sectionName] = element.OuterXml;
			return sectionName;
		}

		/// <summary>
		/// Reads the section of obj from sections (section name to XML text or node) into its
		/// fields. Returns false when sections holds no such section.
		/// </summary>
		public static bool LoadInstance(object obj, FieldSetType setType, string[] members, Hashtable sections, bool keepWhenNull)
		{
			Type type = obj as Type ?? obj.GetType();
			XmlElement element = GetSectionElement(sections, GetLoadSectionName(obj, setType));
			if (element == null)
				return false;
			SettingsXmlFormatter.ReadSettingFields(element, obj is Type ? null : obj, Only(GetSettingFields(type, setType), members, false), keepWhenNull);
			return true;
		}

		/// <summary>
		/// The element of a section held in sections, or null. Malformed XML throws an XmlException.
		/// </summary>
		public static XmlElement GetSectionElement(Hashtable sections, string sectionName)
		{
			if (sections == null)
				return null;
			object data = sections[sectionName];
			if (data == null)
				return null;
			if (data is XmlElement)
				return (XmlElement)data;
			if (data is XmlNode)
				return ((XmlNode)data) is XmlDocument ? ((XmlDocument)data).DocumentElement : (XmlElement)((XmlNode)data).FirstChild;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml((string)data);
			return doc.DocumentElement;
		}

		/// <summary>
		/// Runs the object's deserialization callback, as binary deserialization does once the
		/// object is filled.
		/// </summary>
		public static void CallDeserializationCallback(object obj)
		{
			IDeserializationCallback callback = obj as IDeserializationCallback;
			if (callback != null)
				callback.OnDeserialization(null);
		}
		#endregion
	}
}
