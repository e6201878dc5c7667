using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

using WelmeVio.Serialization;
using WelmeVio.Serialization.Stores;
using WelmeVio.Settings;

namespace WelmeVio.Globalization
{
	/// <summary>
	/// The text of enum values as users read it: a member's Description, or its name, in English;
	/// for an enum marked LocalizedSetting, the program's language may give its own text, from the
	/// enum's section in that language's directory (a child a member, as LocalizedSettings reads
	/// the strings of a class).
	/// </summary>
	public static class LocalizedEnums
	{
		static readonly Hashtable texts = Hashtable.Synchronized(new Hashtable());

		public static string ToString(Enum value)
		{
			if (value == null)
				return null;
			string text;
			return GetTexts(value.GetType()).TryGetValue(value.ToString(), out text) ? text : value.ToString();
		}

		/// <summary>
		/// The member whose text or name is text; throws ArgumentException where none is.
		/// </summary>
		public static T Parse<T>(string text, bool ignoreCase) where T : struct
		{
			T? value = TryParse<T>(text, ignoreCase);
			if (value == null)
				throw new ArgumentException("'" + text + "' is not a value of " + typeof(T).Name);
			return value.Value;
		}

		public static T? TryParse<T>(string text, bool ignoreCase) where T : struct
		{
			if (text == null)
				return null;
			StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			foreach (KeyValuePair<string, string> member in GetTexts(typeof(T)))
			{
				if (string.Equals(member.Value, text, comparison) || string.Equals(member.Key, text, comparison))
					return (T)Enum.Parse(typeof(T), member.Key);
			}
			T parsed;
			if (Enum.TryParse(text, ignoreCase, out parsed))
				return parsed;
			return null;
		}

		static Dictionary<string, string> GetTexts(Type enumType)
		{
			Dictionary<string, string> result = (Dictionary<string, string>)texts[enumType];
			if (result != null)
				return result;

			result = new Dictionary<string, string>();
			foreach (FieldInfo member in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				System.ComponentModel.DescriptionAttribute description = (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(member, typeof(System.ComponentModel.DescriptionAttribute));
				result[member.Name] = description != null ? description.Description : member.Name;
			}
			if (enumType.IsDefined(typeof(LocalizedSettingAttribute), false))
				ReadTranslation(enumType, result);
			texts[enumType] = result;
			return result;
		}

		static void ReadTranslation(Type enumType, Dictionary<string, string> result)
		{
			string languageDirectory = LocalizedSettings.GetLanguageDirectory();
			if (languageDirectory == null || !Directory.Exists(languageDirectory))
				return;
			string sectionName = SettingsSerializer.GetSectionTypeName(enumType);
			try
			{
				AppConfigStore store = new AppConfigStore(languageDirectory);
				XmlElement section = (XmlElement)store.Load(new SectionStoreSpecification(sectionName, sectionName, false, StoreType.Default.ToString(), null));
				if (section == null)
					return;
				foreach (string name in new List<string>(result.Keys))
				{
					XmlElement member = section[SettingsXmlFormatter.EncodeName(name)];
					if (member != null && member.InnerText.Length > 0)
						result[name] = member.InnerText;
				}
			}
			catch (Exception e) when (e is XmlException || e is IOException)
			{
				SettingsLog.LogError("Unable to load the localized texts of " + sectionName, e);
			}
		}
	}
}
