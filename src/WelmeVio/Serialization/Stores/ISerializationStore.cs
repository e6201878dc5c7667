/*
 * Defines the contract for storage back ends that read and write settings sections as XML, either
 * one section at a time, where Load returns an XmlNode and Save takes one, or in bulk, where a
 * Hashtable carries the data for an array of section specifications. It also maps a section to
 * file and dependency names, deletes and searches for sections, and names a default subdirectory
 * per store type.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;


namespace WelmeVio.Serialization.Stores {
/// <summary>Used in conjunction with SerializableHashtable to allow the data held in
/// a SerializableHashtable object to be loaded and saved to any arbitrary location or
/// store. Implemented by SerializableFileStore as XML files.</summary>
public interface ISerializationStore {
	string GetDependencyName(SectionStoreSpecification section);
	string GetFileName(SectionStoreSpecification section);
	void BulkLoad(SectionStoreSpecification[] sections, Hashtable sectionData);
	XmlNode Load(SectionStoreSpecification section);
	void BulkSave(SectionStoreSpecification[] sections, Hashtable sectionData);
	void Save(SectionStoreSpecification section, XmlNode sectionData);
	void Delete(SectionStoreSpecification section);
	/// <summary>
	/// The Comparison orders FileInfo values, so a search runs over files, and maxFilesToSearch is
	/// a count limit handed to the implementation.
	/// </summary>
	string[] FindSections(SectionStoreSpecification section, int maxFilesToSearch, Comparison<FileInfo> comparer);
	string GetDefaultSubdirectory(string storeTypeName);
	/// <summary>
	/// Fills sectionData in place from a parsed document instead of returning a value, in the same
	/// Hashtable style as BulkLoad.
	/// </summary>
	void GetTableFromXml(XmlDocument doc, SectionStoreSpecification section, Hashtable sectionData);
}
/// <summary>
/// The store a settings class is kept in. System keeps each section in a file of its own, named
/// after its key (the image engine's backup chains, whose files are copied to and from the
/// backups); the other names the settings classes carry are aliases of Default: the store chosen
/// for the whole program.
/// </summary>
public enum StoreType {
	Default, AppConfigStore, SingleSectionStore,
	File=Default, XmlFile=Default, System=SingleSectionStore, Content=Default, Memory=Default, LocalMachine=Default,
	RegistryKey=Default, RegistryHKEY_USER=Default, StoreManual_HKEY_LOCAL_MACHINE_Software=Default,
	Application_File_Encrypted=Default, ApplicationSpecificOnly=Default
}
}
