using System;
using System.Runtime.Serialization;
using System.Threading;

using WelmeVio.Traverser;

namespace WelmeVio.CloudDirectories
{
  [Serializable]
  public class SkippedInvalidSpaceDotSyntaxWarningException : PathWarningException
  {
    /// <summary>
    /// The "{0}" in the message is filled by the base class, presumably with the skipped path.
    /// </summary>
    public SkippedInvalidSpaceDotSyntaxWarningException( Path path, CancellationToken cancellationToken = default(CancellationToken) )
      : base( path, "Skipped invalid space-dot syntax {0}", cancellationToken )
    {
    }

    /// <summary>
    /// Needed for deserializing this [Serializable] exception; restores the state saved by the base
    /// class, as this class adds no fields of its own.
    /// </summary>
    public SkippedInvalidSpaceDotSyntaxWarningException( SerializationInfo info, StreamingContext context )
      : base( info, context )
    {
    }
  }
}
