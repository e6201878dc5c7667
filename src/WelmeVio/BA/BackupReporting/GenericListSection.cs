/*
 * Base for report sections that hold one string list for items that succeeded and one for items
 * that failed, plus an ordered list of every item added. The add methods ignore null and duplicate
 * items. The lists are [Setting] fields, alongside the base section's other settings.
 * WriteSectionElements emits each item as a listitem element marked successful true or false.
 */
using System;
using System.Collections;
using WelmeVio.Settings;
using System.Xml;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupReporting
{
    [Serializable, ClassSettingAttribute(ClassSectionType.SectionType)]
    public abstract class GenericListSection : BackupReportSection
    {
        public GenericListSection()
            : base()
        {
            // Only this constructor creates the three lists, and the add methods and accessors use
            // them without a null check.
            this.completeList = new ArrayList();
            this.successfulList = new ArrayList();
            this.unsuccessfulList = new ArrayList();
        }
        public GenericListSection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        [Setting]
        protected ArrayList successfulList;
        [Setting]
        protected ArrayList unsuccessfulList;
        //Used to maintain list order rather than get it from successful + unsuccessful
        [Setting]
        protected ArrayList completeList;

        // Accessors
        public ICollection SuccessfulList
        {
            get { return successfulList; }
        }
        public ICollection UnsuccessfulList
        {
            get { return unsuccessfulList; }
        }

        public void AddSuccessful(string item)
        {
            if (item != null)
            {
                // Duplicates are checked per list, so one item can sit in both result lists while
                // completeList holds it once, at its first position. For example,
                // AddSuccessful("D:") then AddUnsuccessful("D:") leaves D: in both lists and once
                // in completeList. Contains is a linear scan, so each add costs time in proportion
                // to list length.
                if (!successfulList.Contains(item))
                    successfulList.Add(item);
                if (!completeList.Contains(item))
                    completeList.Add(item);
            }
        }

        public void AddUnsuccessful(string item)
        {
            if (item != null)
            {
                if (!unsuccessfulList.Contains(item))
                    unsuccessfulList.Add(item);
                if (!completeList.Contains(item))
                    completeList.Add(item);
            }
        }

        // Overrides
        protected override void WriteSectionElements(XmlTextWriter writer)
        {
            // All successful items are written before the unsuccessful ones, so the XML is grouped
            // by result rather than following completeList's order.
            foreach (string listValue in SuccessfulList)
            {
                writer.WriteStartElement("listitem");
                writer.WriteAttributeString("successful", "true");
                writer.WriteValue(listValue);
                writer.WriteEndElement();
            }

            foreach (string listValue in UnsuccessfulList)
            {
                writer.WriteStartElement("listitem");
                writer.WriteAttributeString("successful", "false");
                writer.WriteValue(listValue);
                writer.WriteEndElement();
            }
        }
    }
}
