using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using WelmeVio.Preferences;
using WelmeVio.Serialization;
using WelmeVio.Serialization.Stores;
using WelmeVio.Settings;

namespace WelmeVio.Globalization
{
	/// <summary>
	/// Gives the localized strings of a class (its static fields marked LocalizedSetting,
	/// OptionallyLocalizedSetting or TargetedLocalizedSetting) the text of the program's language,
	/// from that language's directory in the i18n folder, where each class has its section. The
	/// text in the code is the English one; a language without a section for a class, or a
	/// section without a string, keeps it.
	/// </summary>
	public static class LocalizedSettings
	{
		/// <summary>
		/// A control that has to adjust itself once its texts are localized.
		/// </summary>
		public interface IDoPostLocalizeControlFixes
		{
			void PostLocalizeControlFixes();
		}

		/// <summary>
		/// What LocalizedSettingVerification checks a translated string for.
		/// </summary>
		public static class LocalizedSettingVerificationTypes
		{
			/// <summary>
			/// The string takes no format values; it has to hold the required strings given.
			/// </summary>
			public const int ContainsSpecificKeys = 0;
		}

		const string NewLineMarker = "[NEWLINE]";
		const string LinkStart = "[U]";
		const string LinkEnd = "[/U]";

		static readonly Hashtable loadedTypes = Hashtable.Synchronized(new Hashtable());

		/// <summary>
		/// Loads the localized strings of type for the program's language.
		/// </summary>
		public static void Load(Type type)
		{
			loadedTypes[type] = true;
			string languageDirectory = GetLanguageDirectory();
			if (languageDirectory == null || !Directory.Exists(languageDirectory))
				return;

			string sectionName = SettingsSerializer.GetSectionTypeName(type);
			try
			{
				AppConfigStore store = new AppConfigStore(languageDirectory);
				XmlElement section = (XmlElement)store.Load(new SectionStoreSpecification(sectionName, sectionName, false, StoreType.Default.ToString(), string.Empty));
				if (section == null)
					return;
				SettingsXmlFormatter.ReadSettingFields(section, null, SettingsSerializer.GetSettingFields(type, FieldSetType.Localized), true);
				SettingsXmlFormatter.ReadSettingFields(section, null, SettingsSerializer.GetSettingFields(type, FieldSetType.TargetedLocalized), true);
			}
			catch (Exception e) when (e is XmlException || e is System.Runtime.Serialization.SerializationException || e is IOException)
			{
				SettingsLog.LogError("Unable to load the localized strings of " + sectionName, e);
			}
		}

		/// <summary>
		/// The directory of the program's language, or null for English, whose strings are those
		/// in the code.
		/// </summary>
		internal static string GetLanguageDirectory()
		{
			BasicPreferences preferences = BasicPreferences.GetInstance();
			string languageCode = preferences.LanguageCode;
			if (string.IsNullOrEmpty(languageCode) || languageCode.StartsWith("en", StringComparison.OrdinalIgnoreCase))
				return null;
			return Path.Combine(preferences.I18nPath, languageCode);
		}

		/// <summary>
		/// Sets the members of control that the targeted localized strings of type name, loading
		/// the strings first when type's have not been, then lets the control adjust itself.
		/// </summary>
		public static void LocalizeControl(this Control control, Type type)
		{
			if (!loadedTypes.ContainsKey(type))
				Load(type);

			foreach (SettingField field in SettingsSerializer.GetSettingFields(type, FieldSetType.TargetedLocalized))
			{
				TargetedLocalizedSettingAttribute target = (TargetedLocalizedSettingAttribute)field.Attribute;
				object text = field.Field.GetValue(null);
				if (text == null || target.Names == null || target.Names.Length == 0)
					continue;
				SetTarget(control, target.Names, target.Index, text);
			}

			IDoPostLocalizeControlFixes fixes = control as IDoPostLocalizeControlFixes;
			if (fixes != null)
				fixes.PostLocalizeControlFixes();
		}

		/// <summary>
		/// Follows names from obj through fields and properties and sets the last one (or its
		/// element at index). A name the path does not reach is skipped: the control may leave
		/// that member out.
		/// </summary>
		static void SetTarget(object obj, string[] names, int index, object value)
		{
			for (int i = 0; i < names.Length - 1 && obj != null; i++)
				obj = GetMember(obj, names[i]);
			if (obj == null)
				return;

			string last = names[names.Length - 1];
			if (index >= 0)
			{
				object collection = GetMember(obj, last);
				if (collection is IList && index < ((IList)collection).Count)
					((IList)collection)[index] = value;
				return;
			}

			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
			PropertyInfo property = obj.GetType().GetProperty(last, flags);
			if (property != null && property.CanWrite)
			{
				property.SetValue(obj, value, null);
				return;
			}
			FieldInfo fieldInfo = FindField(obj.GetType(), last);
			if (fieldInfo != null)
				fieldInfo.SetValue(obj, value);
		}

		static object GetMember(object obj, string name)
		{
			FieldInfo field = FindField(obj.GetType(), name);
			if (field != null)
				return field.GetValue(obj);
			PropertyInfo property = obj.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (property != null && property.CanRead && property.GetIndexParameters().Length == 0)
				return property.GetValue(obj, null);
			Control control = obj as Control;
			if (control != null)
			{
				Control[] found = control.Controls.Find(name, true);
				if (found.Length > 0)
					return found[0];
			}
			return null;
		}

		static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (field != null)
					return field;
			}
			return null;
		}

		/// <summary>
		/// The text with each [NEWLINE] marker made a line break.
		/// </summary>
		public static string SetNewLines(string text)
		{
			if (text == null)
				return null;
			return text.Replace(NewLineMarker, Environment.NewLine);
		}

		/// <summary>
		/// Shows text in the link label with line breaks for its [NEWLINE] markers and the part
		/// between [U] and [/U] as the link.
		/// </summary>
		public static void SetupLinkArea(LinkLabel linkLabel, string text)
		{
			text = SetNewLines(text) ?? string.Empty;
			int start = text.IndexOf(LinkStart, StringComparison.Ordinal);
			int end = start < 0 ? -1 : text.IndexOf(LinkEnd, start + LinkStart.Length, StringComparison.Ordinal);
			if (start < 0 || end < 0)
			{
				linkLabel.Text = text;
				linkLabel.LinkArea = new LinkArea(0, 0);
				return;
			}
			string link = text.Substring(start + LinkStart.Length, end - start - LinkStart.Length);
			linkLabel.Text = text.Substring(0, start) + link + text.Substring(end + LinkEnd.Length);
			linkLabel.LinkArea = new LinkArea(start, link.Length);
		}
	}
}
