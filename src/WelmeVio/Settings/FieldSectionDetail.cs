using System;
using WelmeVio.SupportedApplications;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications.Exchange;

namespace WelmeVio.Settings
{
    [Serializable]
    public class FieldSectionDetail
    {
        public readonly FieldSectionType SectionType;
        public readonly string MemberNames;
        /// <summary>
        /// The name of the parent section. If SectionType is FieldSectionType.ParentSection then this should be null or empty.
        /// </summary>
        public readonly string ParentSectionName;

        public FieldSectionDetail(FieldSectionType sectionType, string memberNames, string parentSectionName)
        {
            SectionType = sectionType;
            MemberNames = memberNames;
            ParentSectionName = parentSectionName;
        }
    }
}
