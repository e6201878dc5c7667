/*
 * A serializable settings type derived from JobInstance with no members of its own; both
 * constructors only pass through to the base class.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes
{
    [Serializable]
    [ClassSetting (ClassSectionType.Independent)]
    public class CDPInstance : JobInstance
    {
        public CDPInstance ()
        {
        }


        public CDPInstance(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
