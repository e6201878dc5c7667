/*
 * Groups child report sections into one section and relays events between them and whoever listens
 * to the group. Add wires each child's status, execution-dictionary and translation events to the
 * group, and those events are raised again through the group's own events. Whenever any child's
 * status changes, the group rebuilds its own status from all of its children. Conditions are
 * merged with those of the children. XML output walks the children in an order that puts licence,
 * Hyper-V, recovery, restore and media-usage sections first. After deserialization, Init
 * re-subscribes the group to its children's status changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using WelmeVio.Collections;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;
using IDesign.Helpers;

namespace WelmeVio.BA.BackupReporting
{
	[ClassSetting(ClassSectionType.CS_SECTION)]
	[Serializable]
	public abstract class BackupReportSectionGroup : BackupReportSection, IExecutionDictionaryProvider, IExecutionDictionaryConsumer, IFinaliseReport
	{
		#region member variables

		/// <summary>
		/// Direct children in insertion order. Every loop casts each entry to BackupReportSection,
		/// so the list must hold only section instances. It stays null until Init creates it,
		/// unless deserialization has already filled it.
		/// </summary>
		[Setting] protected ArrayList reportSections =null;

		#endregion

		// constructors

		public BackupReportSectionGroup()
		{
			// A new group starts with an empty child list.
			Init();
		}

		/// <summary>
		/// Init is not called here because the child objects may not be fully restored yet;
		/// OnDeserialization calls it once the object graph is complete.
		/// </summary>
		public BackupReportSectionGroup(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		private void Init()
		{
			if (this.reportSections == null)
			{
				this.reportSections = new ArrayList();
			}
			else
			{
				// Only the status handler is attached here; the dictionary and translation
				// handlers are attached only by Add.
				foreach (BackupReportSection section in this.reportSections)
				{
					section.StatusChanged += new EventHandler(section_StatusChanged);
				}
			}
		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);

			// Runs after the base class has restored state, so a deserialized child list takes the
			// re-subscribe branch of Init.
			Init();
		}

		// properties

		public ArrayList Sections
		{
			get
			{
				// Works on a typed copy, so reordering never touches reportSections itself.
				List<BackupReportSection> listSections = new List<BackupReportSection>(((BackupReportSection[])this.reportSections.ToArray(typeof(BackupReportSection))));
				List<BackupReportSection> orderSections = new List<BackupReportSection>();

				IList<LicenseSection> licenseSections = GetSections<LicenseSection>();
				IList<HyperVSection> hyperVSections = GetSections<HyperVSection>();
                IList<RecoverySection> recoverySections = GetSections<RecoverySection>();
                IList<RestoreSection> restoreSections = GetSections<RestoreSection>();
                IList<WinImageMediaUsageSection> mediaUsageSections = GetSections<WinImageMediaUsageSection>();

                // Drops every child that belongs to one of the five leading groups; for other
                // children each `as` cast yields null, which none of the lists contains. For
                // example, children [Data, Restore, License] come out as [License, Restore, Data].
                listSections.RemoveAll(s => licenseSections.Contains(s as LicenseSection) || hyperVSections.Contains(s as HyperVSection) || recoverySections.Contains(s as RecoverySection) || restoreSections.Contains(s as RestoreSection) || mediaUsageSections.Contains(s as WinImageMediaUsageSection));

				orderSections.AddRange(licenseSections);
				orderSections.AddRange(hyperVSections);
                orderSections.AddRange(recoverySections);
                orderSections.AddRange(restoreSections);
                orderSections.AddRange(mediaUsageSections);

                // Remaining children keep their original relative order after the five leading
                // groups.
                orderSections.AddRange(listSections);

				return new ArrayList(orderSections.ToArray());
			}
		}

		public override IList<BackupCondition> Conditions
		{
			get
			{
				// The group's own conditions come first, then each child's Conditions in list
				// order. Because that property is virtual, nested groups contribute their whole
				// subtree. The result is a fresh list.
				List<BackupCondition> dest = new List<BackupCondition>(conditions.OfType<BackupCondition>());

				foreach (BackupReportSection section in this.reportSections)
				{
					dest.AddRange(section.Conditions);
				}

				return dest;
			}
		}

		/// <summary>
		/// Matches T or any subclass of T, but only among direct children, unlike
		/// GetSections(Type), which matches the exact type and recurses.
		/// </summary>
		public IList<T> GetSections<T>() where T : BackupReportSection
		{
			List<T> subSections = new List<T>();

			foreach (BackupReportSection section in this.reportSections)
			{
				if (section is T)
				{
					subSections.Add((T)section);
				}
			}

			return subSections;
		}

		/// <summary>
		/// Returns the first direct child implementing the interface, or null if none does.
		/// </summary>
		public IBackupEngineSection GetBackupEngineSection()
		{
			foreach (BackupReportSection section in this.reportSections)
			{
				if (section is IBackupEngineSection)
				{
					return section as IBackupEngineSection;
				}
			}

			return null;
		}
		
		public void RemoveSections<T>() where T : BackupReportSection
		{
			// GetSections returns a separate list, so removing from reportSections inside this
			// loop does not disturb the enumeration.
			foreach (T section in GetSections<T>())
			{
				this.reportSections.Remove(section);
			}
		}

		public void ReplaceSections<T>(IList<T> sections) where T : BackupReportSection
		{
			// Removes every direct child of type T or a subclass, then adds the new ones through
			// Add so their events are wired and the status is updated.
			RemoveSections<T>();

			foreach (T section in sections)
			{
				Add(section);
			}
		}

		//
		//Xml generation for plain text and high res bitmaps
		//

		protected override void WriteSectionElements(XmlTextWriter writer)
		{
			// Uses the reordered Sections list, so the XML follows that order rather than
			// insertion order.
			foreach (BackupReportSection section in Sections)
			{
				section.WriteXml(writer);
			}
		}

		protected override void WriteSectionConditions(XmlTextWriter writer)
		{
			EventLog.LogEvent(EventLevel.Info, "BackupReportSectionGroup", string.Format("{0}.WriteSectionConditions({1} condition(s))", GetType().Name, conditions.Count));

			// Writes only the group's own conditions, not the merged list from the Conditions
			// property.
			WriteSectionConditions(writer, conditions.OfType<BackupCondition>().ToList());
		}

		//
		// other members
		//

		public void Add(BackupReportSection section)
		{
			// Null children are silently ignored.
			if (section == null)
				return;

			this.reportSections.Add(section);

			if (section is IExecutionDictionaryProvider)
				((IExecutionDictionaryProvider)section).ExecutionDictionaryChanged += new ExecutionDictionaryChangedEventHandler(BackupReportSectionGroup_ExecutionDictionaryChanged);
			if (section is IExecutionDictionaryConsumer)
				((IExecutionDictionaryConsumer)section).TranslateRequested += new ExecutionDictionaryTranslateRequestedEventHandler(BackupReportSectionGroup_TranslateRequested);

			section.StatusChanged += new EventHandler(section_StatusChanged);

			// Folds the new child into the current status incrementally; a full recompute happens
			// only on a later status change.
			UpdateStatusByChildSection(section);
		}

		private void section_StatusChanged(object sender, EventArgs e)
		{
			CompletelyUpdateStatus();
		}

		protected virtual void CompletelyUpdateStatus()
		{
			// Resetting to Unknown first lets the status fall as well as rise when a child's
			// status improves.
			Status = BackupReportStatus.Unknown;

			foreach (BackupReportSection section in this.reportSections)
			{
				UpdateStatusByChildSection(section);
			}
		}

		//
		// IExecutionDictionaryProvider implementation
		//

		[field: NonSerialized]
		public event ExecutionDictionaryChangedEventHandler ExecutionDictionaryChanged;

		void BackupReportSectionGroup_ExecutionDictionaryChanged(object sender, ExecutionDictionaryChangedEventArgs args)
		{
			// A child's dictionary change is raised again to this group's listeners with the same
			// entry.
			OnExecutionDictionaryChanged(args.DictionaryEntry);
		}

		protected ReplaceableVariable OnExecutionDictionaryChanged(ReplaceableVariable dictionaryEntry)
		{
			ExecutionDictionaryChangedEventArgs args = new ExecutionDictionaryChangedEventArgs(dictionaryEntry);

			EventsHelper.UnsafeFire(ExecutionDictionaryChanged, this, args);

			return dictionaryEntry;
		}

        public virtual ReplaceableVariable[] GetReplaceableVariables()
		{
            ArrayList sectionVariables = new ArrayList();

			foreach (BackupReportSection section in this.reportSections)
			{
                if (section is IExecutionDictionaryProvider)
				{
                    sectionVariables.AddRange(((IExecutionDictionaryProvider)section).GetReplaceableVariables());
				}
			}

            // A flat array built from the direct children that provide variables, in list order;
            // children that are groups supply their own collected variables.
            return (ReplaceableVariable[])sectionVariables.ToArray(typeof(ReplaceableVariable));
		}

        public virtual void Amalgamate(BackupReportSectionGroup newGroup)
        {
            // Appends the other group's conditions and children. Status keeps whichever value is
            // higher in the BackupReportStatus ordering.
            conditions.AddRange(newGroup.conditions);
            reportSections.AddRange(newGroup.reportSections);

            if (newGroup.Status > Status)
                Status = newGroup.Status;
        }

		//
		// IExecutionDictionaryConsumer implementation
		//

		[field: NonSerialized]
		public event ExecutionDictionaryTranslateRequestedEventHandler TranslateRequested;

		void BackupReportSectionGroup_TranslateRequested(object sender, ExecutionDictionaryTranslateRequestedEventArgs args)
		{
			// A child's translation request is passed up to this group's listeners, and their
			// answer returns to the child through the same args object.
			args.TranslatedText = RequestTranslate(args.TextToTranslate, args.IgnoreKeys);
		}

		protected string RequestTranslate(string textToTranslate, string[] ignoreKeys)
		{
			ExecutionDictionaryTranslateRequestedEventArgs args = new ExecutionDictionaryTranslateRequestedEventArgs(textToTranslate, ignoreKeys);

			EventsHelper.UnsafeFire(TranslateRequested, this, args);

			return args.TranslatedText;
		}

		//
		// IFinaliseReport implementation member methods
		//

		public virtual void FinaliseReport()
		{
			// Finalises only direct children; child groups implement IFinaliseReport themselves
			// and pass the call further down.
			foreach (BackupReportSection section in this.reportSections)
			{
				if (section is IFinaliseReport)
				{
					IFinaliseReport finaliseReport = (IFinaliseReport)section;
					finaliseReport.FinaliseReport();
				}
			}
		}

		//
		// other member methods
		//

		public ArrayList GetSections(Type sectionType)
		{
			ArrayList sections = new ArrayList();

			foreach (BackupReportSection section in this.reportSections)
			{
				// Exact type match only. A child group is also searched recursively, so a group
				// whose own type matches is added and then searched as well.
				if (section.GetType() == sectionType)
					sections.Add(section);

				if (section is BackupReportSectionGroup)
				{
					BackupReportSectionGroup group = (BackupReportSectionGroup)section;
					ArrayList subSections = group.GetSections(sectionType);
					sections.AddRange(subSections);
				}
			}

			return sections;
		}
	}
}
