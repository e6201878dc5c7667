using System;
using System.Management;

using WelmeVio.Text;

namespace WelmeVio.HyperV
{
	/// <summary>
	/// Represents an Msvm_Error WMI object and all of its methods and properties.
	/// </summary>
	public class Msvm_Error : WMIHyperVAPIObject<Msvm_Error>
	{
		#region Public Constants - Message Ids
		/// <summary>
		/// Virtual Hard Disk file not found
		/// </summary>
		[WelmeVio.Globalization.Description( "Virtual Hard Disk file not found" )] public const string MessageId_MissingVirtualHardDrive = "40010";
		/// <summary>
		/// Missing Checkpoint
		/// </summary>
		[WelmeVio.Globalization.Description( "Missing Checkpoint" )] public const string MessageId_MissingSnapshot = "40002";
		#endregion Public Constants - Message Ids
		#region Public Constants - Error Source Format
		/// <summary>
		/// Error source format is unknown
		/// </summary>
		public const ushort ErrorSourceFormat_Unknown = 0;
		/// <summary>
		/// Error source format is from a different document
		/// </summary>
		public const ushort ErrorSourceFormat_Other = 1;
		/// <summary>
		/// Error source format is a CIM object handle
		/// </summary>
		public const ushort ErrorSourceFormat_CIMObjectHandle = 2;
		#endregion Public Constants - Error Source Format

		#region Construction
		/// <summary>
		/// Creates an empty Msvm_Error instance.
		/// </summary>
		public Msvm_Error() { return; }
		/// <summary>
		/// Creates Msvm_Error instance from a ManagementObject.
		/// </summary>
		/// <param name="wmiObject">ManagementObject referring to Msvm_Error</param>
		public Msvm_Error( System.Management.ManagementObject wmiObject ) : base( wmiObject )
		{
			return;
		}
		#endregion Construction

		#region Public Properties
		#region Msvm_Error Properties
		/// <summary>
		/// The type of error represented by this object.
		/// </summary>
		public ushort ErrorType { get { return this.Dynamic.WMI_ErrorType as ushort? ?? 0; } }
		/// <summary>
		/// A string defining the error type. <see cref="OtherErrorType"/> SHOULD only be used when this data element's value is 1 ("Other").
		/// </summary>
		public string OtherErrorType { get { return this.Dynamic.WMI_OtherErrorType as string ?? string.Empty; } }
		/// <summary>
		/// A string identifying the entity that raised the error. This might be a managed element or an error provider.
		/// </summary>
		public string OwningEntity { get { return this.Dynamic.WMI_OwningEntity as string ?? string.Empty; } }
		/// <summary>
		/// An identification or reference to the Message, within the unique context of the entity defined in the OwningEntity property.
		/// </summary>
		public string MessageID { get { return this.Dynamic.WMI_MessageID as string ?? string.Empty; } }
		/// <summary>
		/// A detailed description of this error.
		/// </summary>
		public string Message { get { return this.Dynamic.WMI_Message as string ?? string.Empty; } }
		/// <summary>
		/// An array of the strings that could potentially be inserted into 'Message', replacing $1, $2 and so on.
		/// </summary>
		public string[] MessageArguments { get { return this.Dynamic.WMI_MessageArguments as string[] ?? new string[ 0 ]; } }
		/// <summary>
		/// The severity of the error as perceived by the error provider.
		/// </summary>
		public ushort PerceivedSeverity { get { return this.Dynamic.WMI_PerceivedSeverity as ushort? ?? 0; } }
		/// <summary>
		/// The probable cause, if known, of the error. But there may be cases where the provider will not be able to supply this descriptor.
		/// </summary>
		public ushort ProbableCause { get { return this.Dynamic.WMI_ProbableCause as ushort? ?? 0; } }
		/// <summary>
		/// A description of the ProbableCause.
		/// </summary>
		public string ProbableCauseDescription { get { return this.Dynamic.WMI_ProbableCauseDescription as string ?? string.Empty; } }
		/// <summary>
		/// One or more strings that describe recommended actions that should be taken to address the error.
		/// </summary>
		public string[] RecommendedActions { get { return this.Dynamic.WMI_RecommendedActions as string[] ?? new string[ 0 ]; } }
		/// <summary>
		/// A Uniform Resource Identifier (URI), that points to a WMI/CIM object. This WMI/CIM object represents the resource from which the error is generated.
		/// </summary>
		public string ErrorSource { get { return this.Dynamic.WMI_ErrorSource as string ?? string.Empty; } }
		/// <summary>
		/// <para>
		/// Gets the format of the <see cref="ErrorSource"/> value.
		/// The following values are valid:
		/// </para>
		/// <para>
		/// 0: UNKNOWN
		///   Format for the error source.
		/// </para>
		/// <para>
		/// 1: OTHER
		///   <see cref="ErrorSource"/> is in some other format than the described ones.
		///   The format is defined by OtherErrorSourceFormat.
		/// </para>
		/// <para>
		/// 2: CIMOBJECTHANDLE
		///   <see cref="ErrorSource"/> is a CIM Object Handle.
		///   The CIM Object Handle (OH) is an encoding of a CIMOM handle with CIM path that references a resource instance.
		///   The CIMOM handle encodes how a CIM client connects to the CIM server.
		///   This involves information such as the network address of CIMOM and the credentials for authenticating a user.
		///   The CIM path associates an element name such as "CIM_ComputerSystem" with its keys such as name.
		///   <see cref="ErrorSource"/> might contain access information or credentials.
		///   Clients SHOULD consider obfuscating the string value of <see cref="ErrorSource"/> in any messages fed back to the user.
		///   <see cref="ErrorSource"/> is not a value a client should store.
		///   It involves transient handles, network paths and encrypted opaque data.
		///   This format is encoded as a string, with a specialized syntax
		///   (that is, 'CIMObjectHandle: namespace="root\cimv2",classname="CIM_ManagedSystemElement",keyspace="keyname"').
		///   Some characters such as space, dot equals (.=) are preceded by a backslash to serve as an escape character.
		///   Characters that must be escaped include backslash \, double quote ", plus +, semicolon ;, caret ^, dot equal .=, and equal =.
		/// </para>
		/// </summary>
		public ushort ErrorSourceFormat { get { return this.Dynamic.WMI_ErrorSourceFormat as ushort? ?? 0; } }
		/// <summary>
		/// If 'ErrorSourceFormat' is 1 ("Other"), then a string describing the format of ErrorSoucre must be defined in this property.
		/// </summary>
		public string OtherErrorSourceFormat { get { return this.Dynamic.WMI_OtherErrorSourceFormat as string ?? string.Empty; } }
		/// <summary>
		/// A CIM error code for the error indication.
		/// </summary>
		public uint CIMStatusCode { get { return this.Dynamic.WMI_CIMStatusCode as uint? ?? 0; } }
		/// <summary>
		/// Description of the CIMStatusCode.
		/// </summary>
		public string CIMStatusCodeDescription { get { return this.Dynamic.WMI_CIMStatusCodeDescription as string ?? string.Empty; } }
		#endregion Msvm_Error Properties
		#endregion Public Properties

		#region Public Methods
		/// <summary>
		/// Retrieves a ManagementObject that refers to the source of this error.
		/// </summary>
		/// <returns>System.Management.ManagementObject that refers to object that this error represents</returns>
		public System.Management.ManagementObject GetSourceManagementObject()
		{
			// ErrorSource never returns null, because a missing or non-string value becomes
			// string.Empty, so this check catches that empty default and blank text. It runs
			// before the format check, so a blank source reports this message whatever
			// ErrorSourceFormat holds.
			if ( StringHelper.IsNullOrWhiteSpace( this.ErrorSource ) ) { throw new System.ApplicationException( "Cannot construct WMI object from null or empty ErrorSource." ); }
			// Only format 2, a CIM object handle, is treated as a WMI path. Unknown (0) is
			// refused, and it is also what ErrorSourceFormat returns when the property is absent.
			// Other (1) is refused as well. The exception message carries the raw ErrorSource text
			// and the format number.
			if ( this.ErrorSourceFormat != Msvm_Error.ErrorSourceFormat_CIMObjectHandle ) { throw new System.InvalidOperationException( string.Format( "Cannot construct WMI object from ErrorSource '{0}' when ErrorSourceFormat is {1}", this.ErrorSource, this.ErrorSourceFormat ) ); }

			// ManagementPath parses the string as an object path. Any server and namespace must
			// come from the string itself, because no separate scope is supplied.
			System.Management.ManagementPath path = new System.Management.ManagementPath( this.ErrorSource );
			// Without an explicit ManagementScope, anything the path leaves out falls back to the
			// library's default scope on the local machine.
			System.Management.ManagementObject retval = new System.Management.ManagementObject( path );
			// Get() binds the object now. If the source object no longer exists, or its namespace
			// or server cannot be reached, a ManagementException is thrown here instead of at the
			// caller's first property read.
			retval.Get();
			// The caller owns the returned ManagementObject and should dispose it. This method
			// keeps no reference to it, and each call creates and binds a new instance.
			return retval;
		}
		#endregion Public Methods
	} // Msvm_Error
} // WelmeVio.HyperV
