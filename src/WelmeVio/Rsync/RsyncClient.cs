/*
 * Declares a comparison-destination choice, including None, and an interface through which a type
 * applies its settings to Options.
 */
using System.Net.Sockets;
using WelmeVio.Functional;
using WelmeVio.HelperApplications;
using WelmeVio.Logging;
using WelmeVio.Traverser;

namespace WelmeVio.Rsync {
    public enum CompareDestType {
        None,
        Compare,
        Copy,
        Link
    };

    public interface IRsyncOptionsSetter {
        void SetOptions(Options options);
    }
}
