/*
 * Holds a SharePoint engine's selections; a new collection starts with one SharePointSelections
 * set. The getter returns the first item that is a SharePointSelections or a subclass of it, since
 * it tests with is, and returns null when there is none.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.SharePoint
{
	[Serializable()]
	[ClassSetting(ClassSectionType.SettingNameAsBaseKey)]
	public class SharePointEngineSelectionsCollection : SelectionsCollection, ISharePointSelectionsCollection
	{
		public SharePointEngineSelectionsCollection() : base()
		{
			this.mySelections.Add(new SharePointSelections());
		}

		public SharePointEngineSelectionsCollection(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		#region ISharePointSelectionsCollection Members

		public SharePointSelections SharePointSelections
		{
			get 
			{
				foreach (SettingsBase s in this.mySelections)
				{
					if (s is SharePointSelections)
					{
						return s as SharePointSelections;
					}
				}
				return null;
			}
		}

		#endregion
	}
}
