/*
 * Holds a named command argument whose direction and remote-lifetime handling are chosen by
 * CommandParameterOptions flags. SetFromRemote copies the value of the same-named parameter in
 * another command. SetOutputValue stores a result. The two sponsorship checks call
 * SponsorshipManager only when the Remote flag and the matching sponsorship flag are both set and
 * the value is non-null.
 */
using System;
using WelmeVio.Commands.Remoting.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Commands;
using WelmeVio.Serialization.UnRemoting;
using WelmeVio.Runtime.Remoting.Lifetime;

namespace WelmeVio.Commands.Remoting
{
	[Serializable]
	public class CommandParameter
	{
		private string name;
		public Object value;
		public CommandParameterOptions options;

		/// <summary>
		/// A name-only parameter is output-only and starts with a null value.
		/// </summary>
		public CommandParameter(string name)
			: this(name, null, CommandParameterOptions.IsOutput)
		{
		}

		public CommandParameter(string name, object value)
			: this(name, value, CommandParameterOptions.IsInput)
		{
		}

		public CommandParameter(string name, object value, CommandParameterOptions options)
		{
			this.name = name;
			this.options = options;
			this.value = value;
		}

		public string Name
		{
			get { return name; }
		}

		public Object Value
		{
			get { return value; }
		}

		public CommandParameterOptions Options
		{
			get { return options; }
		}

		public bool IsIn
		{
			// Each flag test is true when that bit is present, whatever other flags are combined
			// with it.
			get { return (options & CommandParameterOptions.IsInput) > 0; }
		}

		public bool IsOut
		{
			get { return (options & CommandParameterOptions.IsOutput) > 0; }
		}

		public bool IsRemote
		{
			get { return (options & CommandParameterOptions.Remote) > 0; }
		}

		public bool UnsponsorRemoteOnCompletion
		{
			get { return (options & CommandParameterOptions.UnsponsorRemoteOnCompletion) > 0; }
		}

		public bool SponsorRemoteBeforeExecution
		{
			get { return (options & CommandParameterOptions.SponsorRemoteBeforeExecution) > 0; }
		}

		public void SetFromRemote(IRemotableCommand originalCommand)
		{
			Object valueToSet = null;

			if (originalCommand is ParameterizedRemotableCommand)
			{
				ParameterizedRemotableCommand prc = originalCommand as ParameterizedRemotableCommand;
				// Looks up the parameter with this same name in the other command and takes its
				// value.
				valueToSet = prc[this.Name].Value;
			}
			else
			{
				throw new NotImplementedException();
			}

			this.value = valueToSet;
		}

		public void SetOutputValue(Object value)
		{
			this.value = value;
		}

		public void CheckSponsorshipBeforeExecution()
		{
			// Any one missing condition skips the call, so a local or null value is never
			// registered.
			if (IsRemote == false || SponsorRemoteBeforeExecution == false || Value == null)
				return;
			
			SponsorshipManager.RegisterIfClientCares(Value);
		}

		public void CheckUnsponsorshipOnCompletion()
		{
			if (IsRemote == false || UnsponsorRemoteOnCompletion == false || Value == null)
				return;

			SponsorshipManager.UnregisterIfClientCares(Value);
		}
	}
}
