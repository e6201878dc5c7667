using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Scheduling;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes
{
    /// <summary>
    /// The manual overrides of a scheme (one-off runs and disabled periods), in the order they
    /// were added.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public class ManualOverrideCollection : SettingsBase, ICollection, IEnumerable<ManualOverride>
    {
        [Setting]
        ArrayList overrideList;

        public ManualOverrideCollection()
            : base()
        {
            overrideList = new ArrayList();
        }

        public ManualOverrideCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ManualOverride this[int index]
        {
            get
            {
                return (ManualOverride)overrideList[index];
            }
        }

        public void Add(ManualOverride manualOverride)
        {
            overrideList.Add(manualOverride);
        }

        public void Remove(ManualOverride manualOverride)
        {
            overrideList.Remove(manualOverride);
        }

        public void CopyTo(Array array, int index)
        {
            overrideList.CopyTo(array, index);
        }

        public int Count
        {
            get
            {
                return overrideList.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return overrideList.IsSynchronized;
            }
        }

        public object SyncRoot
        {
            get
            {
                return overrideList.SyncRoot;
            }
        }

        public IEnumerator<ManualOverride> GetEnumerator()
        {
            return overrideList.Cast<ManualOverride>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return overrideList.GetEnumerator();
        }
    }

    /// <summary>
    /// A manual override that stops every scheduled run falling inside Period.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public class DisableOverride : ManualOverride
    {
        [Setting]
        public Period Period;

        public DisableOverride()
        {
        }

        public DisableOverride(Period period)
        {
            this.Period = period;
        }

        public DisableOverride(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
