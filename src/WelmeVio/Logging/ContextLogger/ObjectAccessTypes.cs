using System;

namespace WelmeVio.Logging.ContextLogger
{
	/// <summary>
	/// Specifies types of context events.
	/// </summary>
	[Flags]
	public enum ObjectAccessTypes
	{
		/// <summary>
		/// No object access will be captured.
		/// </summary>
		None = 0,
		/// <summary>
		/// Object constructions will be captured.
		/// </summary>
		Constructors = 1,
		/// <summary>
		/// Method and constructor call will be captured.
		/// </summary>
		MethodCalls = 2,
		/// <summary>
		/// Caught exceptions will be captured.
		/// </summary>
		Exceptions = 4,
		/// <summary>
		/// Property gets will be captured.
		/// </summary>
		PropertyGets = 8,
		/// <summary>
		/// Property sets will be captured.
		/// </summary>
		PropertySets = 16,
		/// <summary>
		/// Field gets will be captured.
		/// </summary>
		FieldGets = 32,
		/// <summary>
		/// Field sets will be captured.
		/// </summary>
		FieldSets = 64,
		/// <summary>
		/// Event handler removals will be captured.
		/// </summary>
		DelegateRemoves = 128,
		/// <summary>
		/// Event handler additions will be captured.
		/// </summary>
		DelegateAdds = 256,
		/// <summary>
		/// Method related access will be captured.
		/// </summary>
		Methods = MethodCalls | Constructors | MethodCalls,
		/// <summary>
		/// Property related access will be captured.
		/// </summary>
		Properties = PropertyGets | PropertySets,
		/// <summary>
		/// Field related access will be captured.
		/// </summary>
		Fields = FieldGets | FieldSets,
		/// <summary>
		/// Delegate related access will be captured.
		/// </summary>
		Delegates = DelegateAdds | DelegateRemoves,
		/// <summary>
		/// All execution access will be captured.
		/// </summary>
		AllExecution = Methods | Properties | Fields | Delegates | Exceptions,
		/// <summary>
		/// User triggered Events are accessed.
		/// </summary>
		Events = 512,
		/// <summary>
		/// Error triggered Events are accessed.
		/// </summary>
		Errors = 1024,
		/// <summary>
		/// All user and error triggered access will be captured.
		/// </summary>
		AllCustom = Events | Errors,
		/// <summary>
		/// All execution, custom, and exception access will be captured.
		/// </summary>
		All = AllExecution | AllCustom | Exceptions
	}
}
