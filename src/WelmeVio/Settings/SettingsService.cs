using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using WelmeVio.Serialization;
using WelmeVio.Serialization.Stores;

namespace WelmeVio.Settings
{
	/// <summary>
	/// Reads and writes sections by name in the stores their classes name. Saves and deletes are
	/// queued and written by ProcessRequests: the settings daemon runs it on each pass for the
	/// requests of other processes, a process working on its own files right after its request.
	/// </summary>
	public class SettingsService : MarshalByRefObject
	{
		/// <summary>
		/// A save or delete queued by the settings daemon for its next pass.
		/// </summary>
		[Serializable]
		public class RequestItem
		{
			public readonly string SectionName;
			/// <summary>
			/// The sections to save (name to XML); null for a delete.
			/// </summary>
			public readonly Hashtable SectionData;

			public RequestItem(string sectionName, Hashtable sectionData)
			{
				SectionName = sectionName;
				SectionData = sectionData;
			}

			public override string ToString()
			{
				return (SectionData == null ? "Delete " : "Save ") + SectionName;
			}
		}

		static SettingsService instance;
		static readonly object instanceLock = new object();

		readonly object storeLock = new object();
		readonly List<RequestItem> requests = new List<RequestItem>();
		readonly Dictionary<StoreType, ISerializationStore> stores = new Dictionary<StoreType, ISerializationStore>();

		protected SettingsService()
		{
		}

		/// <summary>
		/// The service of this process. Once the settings daemon has taken it, the saves of other
		/// processes wait in its queue.
		/// </summary>
		public static SettingsService GetInstance()
		{
			lock (instanceLock)
			{
				if (instance == null)
					instance = new SettingsService();
				return instance;
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public bool IsListEmpty
		{
			get
			{
				lock (requests)
					return requests.Count == 0;
			}
		}

		/// <summary>
		/// Writes the queued saves and deletes in order. A request that fails is logged and dropped,
		/// and the ones after it are still written.
		/// </summary>
		public void ProcessRequests()
		{
			// The store lock is held from taking the requests to writing them, so two callers
			// cannot write them out of order. The requests stay queued until written, so a load
			// finds them without the store lock.
			lock (storeLock)
			{
				RequestItem[] items;
				lock (requests)
					items = requests.ToArray();
				foreach (RequestItem item in items)
				{
					try
					{
						Execute(item);
					}
					catch (Exception e)
					{
						SettingsLog.LogError("Settings request failed: " + item, new RequestItemException(item, e));
					}
				}
				lock (requests)
					requests.RemoveRange(0, items.Length);
			}
		}

		#region Sections
		/// <summary>
		/// The section's data as a table of section name to XML; empty when it is not saved.
		/// A queued save of the section counts as saved.
		/// </summary>
		public Hashtable LoadSections(string sectionName)
		{
			Hashtable result = new Hashtable();
			RequestItem pending = FindPending(sectionName);
			if (pending != null)
			{
				if (pending.SectionData != null)
					result[sectionName] = pending.SectionData[sectionName];
				return result;
			}
			// Without the store lock: a section is written whole to a new file that then replaces
			// the old one. Static settings load in class constructors, which Mono runs under its
			// loader lock, while the holder of the store lock may wait on it to compile code.
			XmlNode node = GetStore(sectionName).Load(GetSpecification(sectionName));
			if (node != null)
				result[sectionName] = node.OuterXml;
			return result;
		}

		/// <summary>
		/// Saves each section of sectionData (section name to XML) under its name; sectionName is
		/// the section the request is for.
		/// </summary>
		public void SaveSections(string sectionName, Hashtable sectionData)
		{
			Submit(new RequestItem(sectionName, sectionData));
		}

		public void DeleteSection(string sectionName)
		{
			Submit(new RequestItem(sectionName, null));
		}

		/// <summary>
		/// The names of the saved sections that match the filter, where "*" stands for any text.
		/// </summary>
		public string[] FindSections(string sectionNameFilter)
		{
			ProcessPendingFor(sectionNameFilter);
			lock (storeLock)
				return GetStore(sectionNameFilter).FindSections(GetSpecification(sectionNameFilter), 0, null);
		}

		/// <summary>
		/// The names of the saved sections that match the filter with their data. Keys holds the
		/// section names; RawSectionData maps each to its XML.
		/// </summary>
		public KeysAndRawSectionData FindSectionsAndData(string sectionNameFilter)
		{
			string[] names = FindSections(sectionNameFilter);
			Hashtable data = new Hashtable();
			lock (storeLock)
			{
				ISerializationStore store = GetStore(sectionNameFilter);
				foreach (string name in names)
				{
					try
					{
						XmlNode node = store.Load(GetSpecification(name));
						if (node != null)
							data[name] = node.OuterXml;
					}
					catch (XmlException e)
					{
						SettingsLog.LogError("Unable to read settings section " + name, e);
					}
				}
			}
			return new KeysAndRawSectionData(names, data);
		}
		#endregion

		#region Requests
		void Submit(RequestItem item)
		{
			lock (requests)
				requests.Add(item);
		}

		void Execute(RequestItem item)
		{
			lock (storeLock)
			{
				if (item.SectionData == null)
				{
					GetStore(item.SectionName).Delete(GetSpecification(item.SectionName));
					return;
				}
				foreach (DictionaryEntry entry in item.SectionData)
				{
					string name = (string)entry.Key;
					XmlElement element = SettingsSerializer.GetSectionElement(item.SectionData, name);
					GetStore(name).Save(GetSpecification(name), element);
				}
			}
		}

		RequestItem FindPending(string sectionName)
		{
			lock (requests)
			{
				for (int i = requests.Count - 1; i >= 0; i--)
				{
					RequestItem item = requests[i];
					if (item.SectionName == sectionName || (item.SectionData != null && item.SectionData.ContainsKey(sectionName)))
						return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Writes the queued requests first when one is for the sections a search covers, so the
		/// search sees them.
		/// </summary>
		void ProcessPendingFor(string sectionNameFilter)
		{
			string typeName = AppConfigStore.GetSectionTypeName(sectionNameFilter);
			bool pending = false;
			lock (requests)
			{
				foreach (RequestItem item in requests)
				{
					if (AppConfigStore.GetSectionTypeName(item.SectionName) == typeName)
						pending = true;
				}
			}
			if (pending)
				ProcessRequests();
		}
		#endregion

		#region Stores
		/// <summary>
		/// The store specification of a section, from the ClassSetting attribute of the class its
		/// name begins with.
		/// </summary>
		public static SectionStoreSpecification GetSpecification(string sectionName)
		{
			string typeName = AppConfigStore.GetSectionTypeName(sectionName);
			ClassSettingAttribute classSetting = GetClassSetting(typeName);
			StoreType storeType = classSetting == null ? StoreType.Default : classSetting.StoreType;
			string subdirectory = classSetting == null ? null : classSetting.Subdirectory;
			return new SectionStoreSpecification(sectionName, typeName, false, storeType.ToString(), subdirectory);
		}

		ISerializationStore GetStore(string sectionName)
		{
			string typeName = AppConfigStore.GetSectionTypeName(sectionName);
			ClassSettingAttribute classSetting = GetClassSetting(typeName);
			StoreType storeType = classSetting == null ? StoreType.Default : classSetting.StoreType;
			lock (stores)
			{
				ISerializationStore store;
				if (!stores.TryGetValue(storeType, out store))
				{
					store = storeType == StoreType.SingleSectionStore ? new SingleSectionStore() : new AppConfigStore(true);
					stores[storeType] = store;
				}
				return store;
			}
		}

		static readonly Hashtable classSettings = Hashtable.Synchronized(new Hashtable());

		static ClassSettingAttribute GetClassSetting(string typeName)
		{
			if (classSettings.ContainsKey(typeName))
				return (ClassSettingAttribute)classSettings[typeName];
			ClassSettingAttribute classSetting = null;
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(typeName, false);
				if (type != null)
				{
					classSetting = ClassSettingAttribute.GetAttribute(type);
					break;
				}
			}
			classSettings[typeName] = classSetting;
			return classSetting;
		}
		#endregion
	}
}
