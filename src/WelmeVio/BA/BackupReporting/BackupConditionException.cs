/*
 * Carries a backup condition code and its severity alongside an ordinary exception message, so a
 * service can throw a condition and a caller can read back which one occurred. Both values are
 * saved as ints under the keys "condition" and "severity" by GetObjectData and read back under the
 * same keys by the protected constructor, so those keys must stay matched.
 */
using System;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupReporting
{

  /// <summary>
  ///   An exception with backup conditition encapsulated, to be used in the services that report backup conditions.
  /// </summary>
  [Serializable]
  public class BackupConditionException : Exception
  {
    #region Fields
    private readonly BackupConditionEnum condition;
    private readonly BackupConditionSeverity severity;
    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Leaves both fields at their enum default, the value zero.
    /// </summary>
    public BackupConditionException()
    {
    }

    public BackupConditionException( BackupConditionEnum condition, BackupConditionSeverity severity, string message )
        : base( message )
    {
      this.condition = condition;
      this.severity = severity;
    }

    /// <summary>
    ///   Creates the exception from all arguments.
    /// </summary>
    public BackupConditionException( BackupConditionEnum condition, BackupConditionSeverity severity, string message, Exception innerException )
        : base( message, innerException )
    {
      this.condition = condition;
      this.severity = severity;
    }


    protected BackupConditionException( SerializationInfo info, StreamingContext context )
        : base( info, context )
    {
      // SerializationInfo throws if a key is absent, so the data must have been written by
      // GetObjectData below.
      this.condition = (BackupConditionEnum)info.GetInt32( "condition" );
      this.severity = (BackupConditionSeverity)info.GetInt32( "severity" );
    }
    #endregion

    public BackupConditionEnum Condition
    {
      get { return condition; }
    }

    public BackupConditionSeverity Severity
    {
      get { return severity; }
    }

    public override void GetObjectData( SerializationInfo info, StreamingContext context )
    {
      // The base call stores the message and inner exception before the two added values.
      base.GetObjectData( info, context );
      info.AddValue( "condition", (int)this.condition );
      info.AddValue( "severity", (int)this.severity );
    }
  }
}
