using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml;

using WelmeVio.Preferences;
using WelmeVio.Settings;

namespace WelmeVio.Serialization.Stores
{
	/// <summary>
	/// Keeps sections in app.config style files in the configuration directory: one file per
	/// section type, named after it, whose "configuration" element lists the sections in
	/// "configSections" and holds each section as an element named after it.
	/// </summary>
	[Serializable]
	public class AppConfigStore : SettingsBase, ISerializationStore
	{
		const string RootElement = "configuration";
		const string SectionsElement = "configSections";

		[NonSetting]
		protected string extension;

		[NonSetting]
		string rootDirectory;

		/// <summary>
		/// With noLoad the store takes no settings of its own from the store; the stores the
		/// program works through are made so, as loading needs a store first.
		/// </summary>
		public AppConfigStore(bool noLoad)
		{
			if (!noLoad)
				LoadSettings();
			Init();
		}

		/// <summary>
		/// A store of its own for the sections kept in rootDirectory.
		/// </summary>
		public AppConfigStore(string rootDirectory) : this(true)
		{
			this.rootDirectory = rootDirectory;
		}

		public AppConfigStore(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			Init();
		}

		protected void Init()
		{
			extension = ".config";
		}

		/// <summary>
		/// Where the sections are kept: the program's data directory, in the subdirectory a class
		/// names (by default its configuration directory).
		/// </summary>
		public virtual string RootDirectory
		{
			get { return rootDirectory ?? BasicPreferences.GetDataPath(); }
		}

		/// <summary>
		/// The section type part of a section name: the name up to the key, default or static
		/// suffix.
		/// </summary>
		public static string GetSectionTypeName(string sectionName)
		{
			foreach (string suffix in new string[] { ClassSettingAttribute.KeySectionNameSuffix, SettingsSerializer.DefaultSectionNameSuffix, SettingsSerializer.StaticSectionNameSuffix })
			{
				int index = sectionName.IndexOf(suffix, StringComparison.Ordinal);
				if (index > 0 && (suffix == ClassSettingAttribute.KeySectionNameSuffix || index + suffix.Length == sectionName.Length))
					return sectionName.Substring(0, index);
			}
			return sectionName;
		}

		#region ISerializationStore
		public virtual string GetDependencyName(SectionStoreSpecification section)
		{
			return GetFileName(section);
		}

		public virtual string GetDefaultSubdirectory(string sectionTypeName)
		{
			return "configuration";
		}

		/// <summary>
		/// The file of the section's type in the subdirectory its class names, or the default one;
		/// a subdirectory written with Windows separators is taken as the same path here.
		/// </summary>
		public virtual string GetFileName(SectionStoreSpecification section)
		{
			string subdirectory = (section.Subdirectory ?? GetDefaultSubdirectory(section.SectionTypeName)).Replace('\\', Path.DirectorySeparatorChar);
			return Path.Combine(Path.Combine(RootDirectory, subdirectory), section.SectionTypeName + extension);
		}

		/// <summary>
		/// The section's element, or null when its file or the section is missing. A file that is
		/// not XML throws an XmlException.
		/// </summary>
		public virtual XmlNode Load(SectionStoreSpecification section)
		{
			string fileName = GetFileName(section);
			if (!File.Exists(fileName))
				return null;
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			return FindSection(doc, section.SectionName);
		}

		public virtual void BulkLoad(SectionStoreSpecification[] sections, Hashtable sectionData)
		{
			foreach (SectionStoreSpecification section in sections)
			{
				XmlNode node = Load(section);
				if (node != null)
					sectionData[section.SectionName] = node.OuterXml;
			}
		}

		public virtual void Save(SectionStoreSpecification section, XmlNode sectionData)
		{
			string fileName = GetFileName(section);
			XmlDocument doc = LoadOrCreate(fileName);
			XmlElement root = doc.DocumentElement;
			XmlNode old = FindSection(doc, section.SectionName);
			XmlNode node = doc.ImportNode(sectionData is XmlDocument ? ((XmlDocument)sectionData).DocumentElement : sectionData, true);
			if (old != null)
				root.ReplaceChild(node, old);
			else
			{
				root.AppendChild(node);
				XmlElement declaration = doc.CreateElement("section");
				declaration.SetAttribute("name", section.SectionName);
				declaration.SetAttribute("type", section.SectionTypeName);
				GetSectionsElement(doc).AppendChild(declaration);
			}
			Write(doc, fileName);
		}

		public virtual void BulkSave(SectionStoreSpecification[] sections, Hashtable sectionData)
		{
			foreach (SectionStoreSpecification section in sections)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml((string)sectionData[section.SectionName]);
				Save(section, doc.DocumentElement);
			}
		}

		public virtual void Delete(SectionStoreSpecification section)
		{
			string fileName = GetFileName(section);
			if (!File.Exists(fileName))
				return;
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			XmlNode node = FindSection(doc, section.SectionName);
			if (node == null)
				return;
			doc.DocumentElement.RemoveChild(node);
			XmlElement sections = GetSectionsElement(doc);
			foreach (XmlElement declaration in sections.SelectNodes("section"))
			{
				if (declaration.GetAttribute("name") == section.SectionName)
					sections.RemoveChild(declaration);
			}
			if (sections.ChildNodes.Count == 0)
				File.Delete(fileName);
			else
				Write(doc, fileName);
		}

		/// <summary>
		/// The names of the sections in the section type's file that match the section name,
		/// where "*" stands for any text.
		/// </summary>
		public virtual string[] FindSections(SectionStoreSpecification section, int maxFilesToSearch, Comparison<FileInfo> comparer)
		{
			string fileName = GetFileName(section);
			List<string> names = new List<string>();
			if (!File.Exists(fileName))
				return names.ToArray();
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			Regex pattern = new Regex("^" + Regex.Escape(section.SectionName).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				if (!(node is XmlElement) || node.Name == SectionsElement)
					continue;
				string name = SettingsXmlFormatter.DecodeName(node.Name);
				if (pattern.IsMatch(name))
					names.Add(name);
			}
			return names.ToArray();
		}

		/// <summary>
		/// Puts the sections of doc that belong to the section's type into sectionData.
		/// </summary>
		public virtual void GetTableFromXml(XmlDocument doc, SectionStoreSpecification section, Hashtable sectionData)
		{
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				if (!(node is XmlElement) || node.Name == SectionsElement)
					continue;
				string name = SettingsXmlFormatter.DecodeName(node.Name);
				if (GetSectionTypeName(name) == section.SectionTypeName)
					sectionData[name] = node.OuterXml;
			}
		}
		#endregion

		static XmlNode FindSection(XmlDocument doc, string sectionName)
		{
			if (doc.DocumentElement == null || doc.DocumentElement.Name != RootElement)
				throw new XmlException("Settings file has no " + RootElement + " element");
			return doc.DocumentElement[SettingsXmlFormatter.EncodeName(sectionName)];
		}

		static XmlDocument LoadOrCreate(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			if (File.Exists(fileName))
			{
				doc.Load(fileName);
				return doc;
			}
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			XmlElement root = doc.CreateElement(RootElement);
			doc.AppendChild(root);
			root.AppendChild(doc.CreateElement(SectionsElement));
			return doc;
		}

		static XmlElement GetSectionsElement(XmlDocument doc)
		{
			XmlElement sections = doc.DocumentElement[SectionsElement];
			if (sections == null)
			{
				sections = doc.CreateElement(SectionsElement);
				doc.DocumentElement.PrependChild(sections);
			}
			return sections;
		}

		/// <summary>
		/// Writes to a new file first and then puts it in the old one's place, so a failed write
		/// leaves the old file as it was and a reader never finds the file missing.
		/// </summary>
		static void Write(XmlDocument doc, string fileName)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(fileName));
			string newFile = fileName + ".new";
			doc.Save(newFile);
			if (File.Exists(fileName))
				File.Replace(newFile, fileName, null);
			else
				File.Move(newFile, fileName);
		}
	}
}
