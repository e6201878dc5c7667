using System.Threading;

namespace WelmeVio.BA.ForensicData.Collectors
{
    // Interface for a class that collects forensic data about a target system, ready to serialise. This design is
    // roughly based on NVelocity and MsBuild Tasks.
    public interface IForensicDataCollector
    {
        ForensicDataType ForensicDataType { get; }

        ForensicDataSerializationGroup SerializationGroup { get; }

        /// <summary>
        /// RunOrder orders collectors; collectors with the same SerializationGroup are grouped when
        /// serialised.
        /// </summary>
        int RunOrder { get; }

        /// <summary>
        /// Collect is called only when this is true.
        /// </summary>
        bool CanRun { get; }

        ForensicDataCollectorResult Result { get; set; }

        /// <summary>
        /// timeoutMs bounds the collection; Result holds the outcome.
        /// </summary>
        ForensicDataCollectorResult Collect(int timeoutMs, CancellationToken cancellationToken);
    }
}
