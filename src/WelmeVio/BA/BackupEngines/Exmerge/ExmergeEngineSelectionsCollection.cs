/*
 * Holds an Exmerge job's selections as a collection seeded with one Exchange mailbox selection.
 */
using System;

using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	[Serializable]
	[ClassSetting(ClassSectionType.Software)]
	public class ExmergeEngineSelectionsCollection : SelectionsCollection, IExmergeSelectionsCollection
	{
		public ExmergeEngineSelectionsCollection() : base (new BackupSelectionsBase[] { new ExchangeMailboxSelections() })
		{}

		public ExmergeEngineSelectionsCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{		
		}

		public ExchangeMailboxSelections ExchangeMailboxSelections
		{
			get
			{
				// Returns the first item cast to ExchangeMailboxSelections. With a null or empty
				// list it returns a fresh empty instance that is not added to the collection, so
				// edits made to that instance are not kept.
				if (this.mySelections != null && this.mySelections.Count > 0)
				{
					return (ExchangeMailboxSelections)mySelections[0];
				}

				return new ExchangeMailboxSelections();
			}
		}
	}
}
