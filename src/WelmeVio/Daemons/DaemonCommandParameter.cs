/*
 * A named value carried by a parameterized daemon command. Flags say whether it travels to the
 * remote side and in which direction it passes between command and proxy. The shorter constructors
 * choose the direction by whether a value is given: no value makes an out-only parameter (IsIn
 * false, IsOut true), and a value makes an in-only one. SetFromRemote refreshes Value from the
 * parameter of the same name on another command.
 */
using System;
using WelmeVio.Commands;

namespace WelmeVio.Daemons
{
	#region DaemonCommandParameter

	/// <summary>
	/// Encapsulates a named and maybe valued command parameter
	/// </summary>
	[Serializable]
	public class DaemonCommandParameter
	{
		/// <summary>
		/// Name of parameter - readonly; cannot be set outside constructor
		/// </summary>
		public readonly
			string Name;

		/// <summary>
		/// Indicates whether the parameter is to be serialized and transmitted remotely during the proxying of the associated command
		/// </summary>
		public readonly
			bool IsRemote;

		/// <summary>
		/// Actual parameter value
		/// </summary>
		public object
			Value;
		
		/// <summary>
		/// If true, indicates that the parameter allows the passing of a value from command to its proxy
		/// </summary>
		public readonly
			bool
			IsIn;

		/// <summary>
		/// If true, indicates that the parameter allows the passing of a value from the proxy back to the command
		/// </summary>
		public bool
			IsOut;

	#region Constructor/s

		/// <summary>
		/// Construtor; parameter value set to null, effectively an Out parameter
		/// </summary>
		/// <param name="name"></param>
		public DaemonCommandParameter(string name)
			: this(name, false, null, false, true)
		{
		}

		/// <summary>
		/// Construtor; parameter value set to null, effectively an Out parameter
		/// </summary>
		/// <param name="name"></param>
		public DaemonCommandParameter(string name, bool isRemote)
			: this(name, isRemote, null, false, true)
		{
		}

		/// <summary>
		/// Construtor; parameter value set to value and passing an in value from command to proxy
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public DaemonCommandParameter(string name, object value)
			: this(name, false, value, true, false)
		{
		}

		/// <summary>
		/// Construtor; parameter value set to value and passing an in value from command to proxy
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public DaemonCommandParameter(string name, bool isRemote, object value)
			: this(name, isRemote, value, true, false)
		{
		}

		/// <summary>
		/// Construtor; parameter value set to value and allowing custom setting of in and out bits
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="isIn">Controls whether this parameter passes a value from command to proxy</param>
		/// <param name="isOut">Controls whether this parameter passes a value from proxy back to command</param>
		public DaemonCommandParameter(string name, bool isRemote, object value, bool isIn, bool isOut)
		{
			// Name is the key SetFromRemote uses to look up the matching parameter on the source
			// command.
			this.Name = name;
			this.IsRemote = isRemote;
			this.Value = value;
			this.IsIn = isIn;
			// IsOut and Value are the only fields that stay writable after construction.
			this.IsOut = isOut;
		}
	#endregion

		/// <summary>
		/// Only a ParameterizedDaemonCommand source is supported; any other type, including null,
		/// throws NotImplementedException. The source must have a parameter with this Name, because
		/// the indexer result is dereferenced directly.
		/// </summary>
		public void
			SetFromRemote(IRemotableCommand originalCommand)
		{
			object
				value = null;

			if (originalCommand is ParameterizedDaemonCommand)
			{
				ParameterizedDaemonCommand
					originalParameterisedRemotableDaemonCommand = originalCommand as ParameterizedDaemonCommand;

				value = originalParameterisedRemotableDaemonCommand[this.Name].Value;
			}
			else
				throw new NotImplementedException();

			// Overwrites Value whatever IsIn or IsOut say.
			Value = value;
		}
	}

	#endregion
}
