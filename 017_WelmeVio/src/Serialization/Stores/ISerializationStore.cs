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
	string[] FindSections(SectionStoreSpecification section, int maxFilesToSearch, Comparison<FileInfo> comparer);
	string GetDefaultSubdirectory(string storeTypeName);
	void GetTableFromXml(XmlDocument doc, SectionStoreSpecification section, Hashtable sectionData);
}
public enum StoreType {
	Default, AppConfigStore, SingleSectionStore
}
}
