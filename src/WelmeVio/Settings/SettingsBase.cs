using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

using WelmeVio.Serialization;
using WelmeVio.Serialization.Stores;
using WelmeVio.Serialization.UnRemoting;

namespace WelmeVio.Settings
{
	/// <summary>
	/// Base of the settings classes: the fields marked as settings are saved to and loaded from
	/// the object's section in the settings store (see ClassSettingAttribute and
	/// SettingsSerializer), and the object is copied whole by serialization.
	/// </summary>
	[Serializable]
	public abstract class SettingsBase : WelmeVio.Logging.LoggingBase, ISerializable, IDeserializationCallback, IUnRemoteSerializable
	{
		/// <summary>
		/// Set by the programs whose settings the settings daemon of the service process keeps.
		/// </summary>
		public static bool UseServer;

		/// <summary>
		/// The version of the class the settings were saved by; 0 for settings saved before the
		/// class had versions. A new object has CurrentSettingsVersion.
		/// </summary>
		[Setting]
		protected int settingsVersion;

		/// <summary>
		/// When the settings were last saved; MinValue for settings never saved.
		/// </summary>
		[Setting]
		private DateTime settingsValidityDate = DateTime.MinValue;

		public DateTime SettingsValidityDate
		{
			get { return settingsValidityDate; }
		}

		protected SettingsBase()
		{
			settingsVersion = CurrentSettingsVersion;
		}

		/// <summary>
		/// Restores the fields that GetObjectData wrote. Settings read from a section carry only the
		/// setting fields; the others keep the values their initializers give.
		/// </summary>
		protected SettingsBase(SerializationInfo info, StreamingContext context)
		{
			settingsVersion = 0;
			Dictionary<string, FieldInfo> fields = GetCopiedFields(GetType());
			foreach (SerializationEntry entry in info)
			{
				FieldInfo field;
				if (!fields.TryGetValue(entry.Name, out field))
				{
					SettingField setting = FindSettingField(GetType(), entry.Name);
					if (setting == null)
						continue;
					field = setting.Field;
				}
				if (entry.Value == null && field.FieldType.IsValueType && Nullable.GetUnderlyingType(field.FieldType) == null)
					continue;
				field.SetValue(this, ConvertValue(entry.Value, field.FieldType));
			}
		}

		#region Versions
		/// <summary>
		/// The version the class's settings have now; a class raises it with each change that its
		/// HandleSettingsUpgrade steps upgrade older settings for.
		/// </summary>
		public virtual int CurrentSettingsVersion
		{
			get { return 0; }
		}

		/// <summary>
		/// Whether CheckSettingsUpgrade saves the settings once it has upgraded them.
		/// </summary>
		protected virtual bool SaveOnSettingsUpgrade
		{
			get { return false; }
		}

		/// <summary>
		/// Upgrades settings saved by an older version; overrides add a step for each version
		/// below the current one. Returns true when an upgrade was needed.
		/// </summary>
		protected virtual bool HandleSettingsUpgrade()
		{
			return HandleChildSettingsUpgrades() | (settingsVersion < CurrentSettingsVersion);
		}

		/// <summary>
		/// Upgrades the settings objects this one holds; true when one of them needed it.
		/// </summary>
		protected virtual bool HandleChildSettingsUpgrades()
		{
			bool upgraded = false;
			foreach (SettingField field in SettingsSerializer.GetSettingFields(GetType(), FieldSetType.Normal))
			{
				SettingsBase child = field.Field.GetValue(this) as SettingsBase;
				if (child != null && child != this && child.settingsVersion < child.CurrentSettingsVersion)
				{
					child.HandleSettingsUpgrade();
					child.settingsVersion = child.CurrentSettingsVersion;
					upgraded = true;
				}
			}
			return upgraded;
		}

		/// <summary>
		/// Runs HandleSettingsUpgrade when the settings are older than the class, marks them
		/// current and, where SaveOnSettingsUpgrade says so, saves them. True when they were
		/// upgraded.
		/// </summary>
		public bool CheckSettingsUpgrade()
		{
			if (settingsVersion >= CurrentSettingsVersion)
				return false;
			HandleSettingsUpgrade();
			settingsVersion = CurrentSettingsVersion;
			if (SaveOnSettingsUpgrade)
				SaveSettings();
			return true;
		}
		#endregion

		#region Loading and saving
		/// <summary>
		/// Loads the object's section from the store. Returns false, leaving the fields as they
		/// are, when there is none or it cannot be read.
		/// </summary>
		public virtual bool LoadSettings()
		{
			return LoadSettings(false);
		}

		/// <summary>
		/// Loads the object's section; with direct from the files themselves, also where the
		/// settings daemon of the service is used.
		/// </summary>
		public bool LoadSettings(bool direct)
		{
			return Load(this, FieldSetType.Normal, null, true, null, direct);
		}

		/// <summary>
		/// Loads the defaults saved for the class by SaveDefaultSettings.
		/// </summary>
		public bool LoadDefaultSettings()
		{
			return LoadSettings(this, FieldSetType.Default, null, true, null);
		}

		/// <summary>
		/// Loads obj's section for setType from sections (section name to XML) when it holds it;
		/// otherwise, when fromStore is set, from the store. Returns false when there is no such
		/// section or it cannot be read; the error is logged and the fields keep their values.
		/// </summary>
		public static bool LoadSettings(object obj, FieldSetType setType, string[] members, bool fromStore, Hashtable sections)
		{
			return Load(obj, setType, members, fromStore, sections, false);
		}

		static bool Load(object obj, FieldSetType setType, string[] members, bool fromStore, Hashtable sections, bool direct)
		{
			string sectionName = SettingsSerializer.GetLoadSectionName(obj, setType);
			Type type = obj as Type ?? obj.GetType();
			ClassSettingAttribute classSetting = ClassSettingAttribute.GetAttribute(type);
			bool keepWhenNull = classSetting != null && classSetting.AutoUpdateWhenNull;
			SettingsBase settings = obj as SettingsBase;
			try
			{
				if ((sections == null || sections[sectionName] == null) && fromStore)
					sections = LoadSection(obj, setType, direct);

				if (sections == null || sections[sectionName] == null)
				{
					if (fromStore && classSetting != null && classSetting.AutoCreateWhenMissing && settings != null)
						SaveSections(settings, setType, direct);
					return false;
				}

				int version = settings == null ? 0 : settings.settingsVersion;
				if (settings != null)
					settings.settingsVersion = 0;
				if (!SettingsSerializer.LoadInstance(obj, setType, members, sections, keepWhenNull))
				{
					if (settings != null)
						settings.settingsVersion = version;
					return false;
				}
				SettingsSerializer.CallDeserializationCallback(obj);
				return true;
			}
			catch (Exception e) when (e is XmlException || e is SerializationException || e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
			{
				SettingsLog.LogError("Unable to load settings section " + sectionName, e);
				return false;
			}
		}

		/// <summary>
		/// Saves the object's setting fields as its section.
		/// </summary>
		public virtual void SaveSettings()
		{
			SaveSettings(false);
		}

		/// <summary>
		/// Saves the object's section; with direct to the files themselves, also where the
		/// settings daemon of the service is used.
		/// </summary>
		public void SaveSettings(bool direct)
		{
			settingsValidityDate = DateTimeEx.Now;
			SaveSections(this, FieldSetType.Normal, direct);
		}

		/// <summary>
		/// Saves the object's setting fields as the defaults of its class, which
		/// LoadDefaultSettings gives to new objects.
		/// </summary>
		public void SaveDefaultSettings()
		{
			SaveSections(this, FieldSetType.Default, false);
		}

		/// <summary>
		/// Saves the section straight to its file in the store, past the settings daemon; into
		/// directory when one is given, else into the class's own store directory.
		/// </summary>
		protected void SaveSettingsDirectToFile(string directory)
		{
			BeforeSerialization();
			Hashtable sections = new Hashtable();
			string sectionName = SettingsSerializer.SaveInstance(this, FieldSetType.Normal, null, sections);
			if (directory == null)
			{
				SaveStoredSections(sectionName, sections, true);
				return;
			}
			SectionStoreSpecification section = GetDirectorySpecification(sectionName);
			GetDirectoryStore(directory, section).Save(section, SettingsSerializer.GetSectionElement(sections, sectionName));
		}

		protected void SaveSettingsDirectToFile()
		{
			SaveSettingsDirectToFile(null);
		}

		/// <summary>
		/// Loads the section straight from its file, past the settings daemon; from directory when
		/// one is given, else from the class's own store directory. False when there is no such
		/// section or it cannot be read.
		/// </summary>
		protected bool LoadSettingsDirectFromFile(string directory)
		{
			if (directory == null)
				return LoadSettings(true);
			string sectionName = SettingsSerializer.GetLoadSectionName(this, FieldSetType.Normal);
			try
			{
				SectionStoreSpecification section = GetDirectorySpecification(sectionName);
				XmlNode node = GetDirectoryStore(directory, section).Load(section);
				if (node == null)
					return false;
				Hashtable sections = new Hashtable();
				sections[sectionName] = node.OuterXml;
				return Load(this, FieldSetType.Normal, null, false, sections, true);
			}
			catch (Exception e) when (e is XmlException || e is System.IO.IOException || e is UnauthorizedAccessException)
			{
				SettingsLog.LogError("Unable to load settings section " + sectionName + " from " + directory, e);
				return false;
			}
		}

		protected bool LoadSettingsDirectFromFile()
		{
			return LoadSettingsDirectFromFile(null);
		}

		/// <summary>
		/// A section kept in a directory the caller gives: its file lies in that directory itself.
		/// </summary>
		static SectionStoreSpecification GetDirectorySpecification(string sectionName)
		{
			SectionStoreSpecification section = SettingsService.GetSpecification(sectionName);
			return new SectionStoreSpecification(section.SectionName, section.SectionTypeName, section.IsEncrypted, section.StoreTypeName, string.Empty);
		}

		/// <summary>
		/// The store of a directory the caller gives: a class kept in a single section store has
		/// each section in a file of its own there, named by its key, as in its own store.
		/// </summary>
		static AppConfigStore GetDirectoryStore(string directory, SectionStoreSpecification section)
		{
			if (section.StoreTypeName == StoreType.SingleSectionStore.ToString())
				return new SingleSectionStore(directory);
			return new AppConfigStore(directory);
		}

		/// <summary>
		/// Removes the object's section from the store.
		/// </summary>
		public void DeleteSettings()
		{
			DeleteStoredSection(SettingsSerializer.GetStoreSectionName(this, FieldSetType.Normal), false);
		}

		/// <summary>
		/// The file the store keeps type's section for setType in; with a key, the file of that
		/// keyed section.
		/// </summary>
		public static string GetFileName(Type type, FieldSetType setType)
		{
			return GetFileName(type, setType, null);
		}

		public static string GetFileName(Type type, FieldSetType setType, string key)
		{
			string sectionName = key == null ? SettingsSerializer.GetStoreSectionName(type, setType) : SettingsSerializer.GetSectionName(type, key);
			return new AppConfigStore(true).GetFileName(SettingsService.GetSpecification(sectionName));
		}

		/// <summary>
		/// The section of obj for setType from the store, in a table under its load name; null
		/// when it is not saved.
		/// </summary>
		static Hashtable LoadSection(object obj, FieldSetType setType, bool direct)
		{
			string storeName = SettingsSerializer.GetStoreSectionName(obj, setType);
			Hashtable stored = LoadStoredSections(storeName, direct);
			if (stored[storeName] == null)
				return null;
			Hashtable sections = new Hashtable();
			sections[SettingsSerializer.GetLoadSectionName(obj, setType)] = stored[storeName];
			return sections;
		}

		/// <summary>
		/// Writes the fields of obj (a settings object, or a Type for its static settings) for
		/// setType to the store.
		/// </summary>
		internal static void SaveSections(object obj, FieldSetType setType, bool direct)
		{
			SettingsBase settings = obj as SettingsBase;
			if (settings != null)
				settings.BeforeSerialization();
			Hashtable sections = new Hashtable();
			string loadName = SettingsSerializer.SaveInstance(obj, setType, null, sections);
			string storeName = SettingsSerializer.GetStoreSectionName(obj, setType);
			if (storeName != loadName)
			{
				XmlElement element = SettingsSerializer.GetSectionElement(sections, loadName);
				XmlElement renamed = element.OwnerDocument.CreateElement(SettingsXmlFormatter.EncodeName(storeName));
				while (element.HasChildNodes)
					renamed.AppendChild(element.FirstChild);
				sections.Remove(loadName);
				sections[storeName] = renamed.OuterXml;
			}
			SaveStoredSections(storeName, sections, direct);
		}

		#region Store access
		/// <summary>
		/// The stored sections named sectionName (section name to XML).
		/// </summary>
		internal static Hashtable LoadStoredSections(string sectionName, bool direct)
		{
			return SettingsService.GetInstance().LoadSections(sectionName);
		}

		internal static void SaveStoredSections(string sectionName, Hashtable sections, bool direct)
		{
			SettingsService service = SettingsService.GetInstance();
			service.SaveSections(sectionName, sections);
			service.ProcessRequests();
		}

		internal static void DeleteStoredSection(string sectionName, bool direct)
		{
			SettingsService service = SettingsService.GetInstance();
			service.DeleteSection(sectionName);
			service.ProcessRequests();
		}

		internal static string[] FindStoredSections(string sectionNameFilter)
		{
			return SettingsService.GetInstance().FindSections(sectionNameFilter);
		}

		internal static KeysAndRawSectionData FindStoredSectionsAndData(string sectionNameFilter)
		{
			return SettingsService.GetInstance().FindSectionsAndData(sectionNameFilter);
		}
		#endregion

		/// <summary>
		/// Called before the object's fields are written, so a class can bring derived fields up
		/// to date first.
		/// </summary>
		protected virtual void BeforeSerialization()
		{
		}
		#endregion

		#region Copies
		/// <summary>
		/// A copy of obj in this application domain, made by serializing it whole.
		/// </summary>
		public static T CloneLocal<T>(T obj)
		{
			if (obj == null)
				return obj;
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter(null, new StreamingContext(StreamingContextStates.Clone));
			using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
			{
				formatter.Serialize(stream, obj);
				stream.Position = 0;
				return (T)formatter.Deserialize(stream);
			}
		}

		/// <summary>
		/// The key the object's section is named by: its key settings' values joined by dots, or
		/// null when its class has none.
		/// </summary>
		public virtual object ReadSectionKey()
		{
			return SettingsSerializer.GetFieldKey(this);
		}

		/// <summary>
		/// The values of the given fields that are saved or copied; a class can give a field's
		/// value another form here.
		/// </summary>
		public virtual void GetObjectData(FieldInfo[] fieldMembers, out object[] fieldData)
		{
			BeforeSerialization();
			fieldData = new object[fieldMembers.Length];
			for (int i = 0; i < fieldMembers.Length; i++)
				fieldData[i] = fieldMembers[i].GetValue(this);
		}

		/// <summary>
		/// Writes every field except those marked NonSetting or NonSerialized, and event handlers.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			BeforeSerialization();
			Dictionary<string, FieldInfo> fields = GetCopiedFields(GetType());
			string[] names = new string[fields.Count];
			FieldInfo[] fieldMembers = new FieldInfo[fields.Count];
			fields.Keys.CopyTo(names, 0);
			fields.Values.CopyTo(fieldMembers, 0);
			object[] data;
			GetObjectData(fieldMembers, out data);
			for (int i = 0; i < names.Length; i++)
				info.AddValue(names[i], data[i], fieldMembers[i].FieldType);
		}

		public virtual void OnDeserialization(object sender)
		{
		}

		void IUnRemoteSerializable.GetObjectData(out string[] members, out object[] data)
		{
			BeforeSerialization();
			Dictionary<string, FieldInfo> fields = GetCopiedFields(GetType());
			FieldInfo[] fieldMembers = new FieldInfo[fields.Count];
			fields.Values.CopyTo(fieldMembers, 0);
			members = new string[fieldMembers.Length];
			for (int i = 0; i < fieldMembers.Length; i++)
				members[i] = fieldMembers[i].Name;
			GetObjectData(fieldMembers, out data);
		}

		void IUnRemoteSerializable.SetObjectData(MemberInfo[] members, object[] data)
		{
			for (int i = 0; i < members.Length; i++)
				((FieldInfo)members[i]).SetValue(this, data[i]);
			OnDeserialization(this);
		}

		static readonly Hashtable copiedFieldsCache = Hashtable.Synchronized(new Hashtable());

		/// <summary>
		/// The fields a copy carries, by the name they are written under: the field's name, or for
		/// a base class field hidden by a derived one, its class's name and the field's.
		/// </summary>
		static Dictionary<string, FieldInfo> GetCopiedFields(Type type)
		{
			Dictionary<string, FieldInfo> fields = (Dictionary<string, FieldInfo>)copiedFieldsCache[type];
			if (fields != null)
				return fields;
			fields = new Dictionary<string, FieldInfo>();
			for (Type t = type; t != null && t != typeof(MarshalByRefObject); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType))
						continue;
					MemberSettingAttribute attrib = MemberSettingAttribute.GetAttribute(field);
					if (attrib is NonSettingAttribute)
						continue;
					string name = fields.ContainsKey(field.Name) ? t.Name + "+" + field.Name : field.Name;
					fields[name] = field;
				}
			}
			copiedFieldsCache[type] = fields;
			return fields;
		}

		static SettingField FindSettingField(Type type, string name)
		{
			foreach (SettingField field in SettingsSerializer.GetSettingFields(type, FieldSetType.Normal))
			{
				if (field.Name == name)
					return field;
			}
			return null;
		}

		static object ConvertValue(object value, Type fieldType)
		{
			if (value == null || fieldType.IsInstanceOfType(value))
				return value;
			Type type = Nullable.GetUnderlyingType(fieldType) ?? fieldType;
			if (type.IsEnum)
				return Enum.ToObject(type, value);
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
				return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
			return value;
		}
		#endregion
	}
}
