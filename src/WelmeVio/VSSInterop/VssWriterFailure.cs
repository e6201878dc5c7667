/*
 * Records one writer failure with values that only its constructor sets, and turns them into a
 * single text line through ToString.
 */
using System;
using System.Text;

namespace WelmeVio.VSSInterop
{
    /// <summary>
    /// Describes a writer that failed during a VSS gather step.
    /// </summary>
    public class VssWriterFailure
    {
        /// <summary>
        /// When this is Unknown, ToString leaves out the stage prefix, so the line starts with the
        /// writer ID.
        /// </summary>
        public VssWriterFailureStage Stage { get; private set; }

        public Guid WriterId { get; private set; }

        public Guid InstanceId { get; private set; }

        public string WriterName { get; private set; }

        public VssWriterState State { get; private set; }

        public VssWriterError Error { get; private set; }


        /// <summary>
        /// The setters are private and only this constructor assigns them, so a failure cannot
        /// change after it is built.
        /// </summary>
        public VssWriterFailure( VssWriterFailureStage stage, Guid writerId, Guid instanceId, string writerName, VssWriterState state, VssWriterError error )
        {
            Stage = stage;
            WriterId = writerId;
            InstanceId = instanceId;
            WriterName = writerName;
            State = state;
            Error = error;
        }


        /// <summary>
        /// Enum values are written through their ToString, and a null WriterName prints as an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            // Summary
            var sb = new StringBuilder();

            // "GatherWriterMetadata" or "GatherWriterStatus"
            if ( Stage != VssWriterFailureStage.Unknown )
                sb.Append( string.Format( "{0} - ", Stage ) );

            // Produces, for example, "GatherWriterStatus - {writer-guid}: Name (State);
            // instanceId: {guid}; error: Error".
            sb.Append( string.Format( "{0}: {1} ({2}); instanceId: {3}; error: {4}", WriterId, WriterName, State, InstanceId, Error ) );

            return sb.ToString();
        }
    }
}
