/*
 * Declares that the SharePoint engine accepts only SharePoint site selections. The list is set in
 * the default constructor and again in OnDeserialization, because the deserialization constructor
 * passes straight to the base.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Settings;

using WelmeVio.BA.BackupSelections;

namespace WelmeVio.BA.BackupEngines.SharePoint
{
	[Serializable()]
	[ClassSetting(ClassSectionType.SettingNameAsBaseKey)]
	public class SharePointEngineCapabilities : EngineCapabilities
	{
		public SharePointEngineCapabilities() : base()
		{
			this.SetupSelections(new SelectionTypeEnum[] 
				{
					SelectionTypeEnum.SharePointSite
				}
			);
		}
				
		public SharePointEngineCapabilities(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);

			this.SetupSelections(new SelectionTypeEnum[] 
				{
					SelectionTypeEnum.SharePointSite
				}
				);
		}
	}
}
