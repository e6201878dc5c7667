using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace WelmeVio.Rsync {
    /// <summary>
    /// The rsync command-line options a job runs with, read from the [Description] of each
    /// RsyncArgsNames field.
    /// </summary>
    [Serializable]
    public class RsyncArgs {
        readonly Dictionary<RsyncArgsNames, string> args = new Dictionary<RsyncArgsNames, string>();

        public RsyncArgs(string jobId) {
            JobId = jobId;
            foreach (FieldInfo field in typeof(RsyncArgsNames).GetFields(BindingFlags.Public | BindingFlags.Static)) {
                var description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (description != null)
                    args[(RsyncArgsNames)field.GetValue(null)] = description.Description;
            }
        }

        public string JobId { get; private set; }

        public string this[RsyncArgsNames name] {
            get { return args[name]; }
        }
    }
}
