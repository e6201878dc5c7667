using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using WelmeVio.Serialization.UnRemoting;

namespace WelmeVio.Commands.Remoting
{
	/// <summary>
	/// A command that calls a method (or reads a property), by name, on the service object that GetService returns
	/// where the command runs (or a static method of GetServiceStaticType). The parameters are
	/// matched to the method's parameters by name; out and ref values and the return value come
	/// back in the command.
	/// </summary>
	[Serializable]
	public abstract class ParameterizedRemotableCommand : RemotableCommand, IEnumerable<CommandParameter>
	{
		private string serviceCommandName;
		private CommandParameter[] parameters;
		private object returnValue;
		private bool isRemoteReturnValue;
		private bool noSponsorship;

		protected ParameterizedRemotableCommand(string serviceCommandName, params CommandParameter[] parameters)
		{
			this.serviceCommandName = serviceCommandName;
			this.parameters = parameters ?? new CommandParameter[0];
		}

		public string ServiceCommandName
		{
			get { return serviceCommandName; }
		}

		public object ReturnValue
		{
			get { return returnValue; }
		}

		/// <summary>
		/// When set, the return value is handed back as it is (a remote reference stays one);
		/// otherwise it is copied into a plain local object first.
		/// </summary>
		public bool IsRemoteReturnValue
		{
			get { return isRemoteReturnValue; }
			set { isRemoteReturnValue = value; }
		}

		/// <summary>This command, with the sponsoring of its remote parameters switched off.</summary>
		public ParameterizedRemotableCommand WithNoSponsorship
		{
			get
			{
				noSponsorship = true;
				return this;
			}
		}

		public CommandParameter this[string name]
		{
			get { return Array.Find(parameters, p => p.Name == name); }
		}

		public abstract object GetService();

		/// <summary>The type whose static method is called when GetService returns null.</summary>
		public virtual Type GetServiceStaticType()
		{
			return null;
		}

		public override bool HasRemoteBits
		{
			get { return Array.Exists(parameters, p => p.IsRemote); }
		}

		public override void SetRemoteBits(IRemotableCommand originalCommand)
		{
			foreach (CommandParameter parameter in parameters)
			{
				if (parameter.IsRemote)
					parameter.SetFromRemote(originalCommand);
			}
			// A remote return value is the reference the original brought back, not the copy in
			// its serialized command.
			if (isRemoteReturnValue)
				returnValue = ((ParameterizedRemotableCommand)originalCommand).returnValue;
		}

		public override void SponsorParametersBeforeExecution()
		{
			if (noSponsorship)
				return;
			foreach (CommandParameter parameter in parameters)
				parameter.CheckSponsorshipBeforeExecution();
		}

		public override void UnsponsorParametersOnCompletion()
		{
			if (noSponsorship)
				return;
			foreach (CommandParameter parameter in parameters)
				parameter.CheckUnsponsorshipOnCompletion();
		}

		protected override void Execute()
		{
			// No method name is a ping: the command only has to get there and back.
			if (String.IsNullOrEmpty(serviceCommandName))
				return;

			object service = GetService();
			Type serviceType = service != null ? service.GetType() : GetServiceStaticType();
			if (serviceType == null)
				throw new InvalidOperationException(String.Format("No service to run '{0}' on", serviceCommandName));

			BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy
				| (service != null ? BindingFlags.Instance : BindingFlags.Static);
			MethodInfo method = FindMethod(serviceType, flags);
			if (method == null && parameters.Length == 0)
			{
				// A name without parameters may be a property of the service, which is read.
				PropertyInfo property = serviceType.GetProperty(serviceCommandName, flags);
				if (property != null)
					method = property.GetGetMethod(true);
			}
			if (method == null)
				throw new MissingMethodException(serviceType.FullName, serviceCommandName);

			ParameterInfo[] methodParameters = method.GetParameters();
			object[] arguments = new object[methodParameters.Length];
			for (int i = 0; i < methodParameters.Length; i++)
			{
				CommandParameter parameter = this[methodParameters[i].Name];
				arguments[i] = parameter == null ? null : parameter.Value;
			}

			object result;
			try
			{
				result = method.Invoke(service, arguments);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}

			for (int i = 0; i < methodParameters.Length; i++)
			{
				CommandParameter parameter = this[methodParameters[i].Name];
				if (parameter != null && parameter.IsOut)
					parameter.SetOutputValue(arguments[i]);
			}

			returnValue = (isRemoteReturnValue || result == null) ? result : UnRemoter.UnRemote(result);
		}

		/// <summary>
		/// The method with the command's name whose parameters the command's parameters name; an
		/// empty name asks for nothing and finds nothing to call.
		/// </summary>
		private MethodInfo FindMethod(Type serviceType, BindingFlags flags)
		{
			foreach (MethodInfo candidate in serviceType.GetMethods(flags))
			{
				if (candidate.Name != serviceCommandName)
					continue;
				ParameterInfo[] candidateParameters = candidate.GetParameters();
				if (candidateParameters.Length != parameters.Length)
					continue;
				if (Array.TrueForAll(candidateParameters, p => this[p.Name] != null))
					return candidate;
			}
			return null;
		}

		public IEnumerator<CommandParameter> GetEnumerator()
		{
			return ((IEnumerable<CommandParameter>)parameters).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return parameters.GetEnumerator();
		}

		public override string ToString()
		{
			return String.Format("{0} ('{1}')", base.ToString(), serviceCommandName);
		}
	}
}
