// Stand-in for the Windows PowerShell 1.0 hosting API that PowerShellStandard.Library lacks
// (RunspaceConfiguration with snap-ins, RunspaceFactory.CreateRunspace(RunspaceConfiguration),
// RunspaceInvoke, Pipeline, PipelineReader, PSSnapInInfo, PSSnapInException), which the Exchange
// management shell wrapper (017 ExchangePowershell) hosts the Exchange snap-in with. A snap-in is
// found where Windows PowerShell registers it (HKLM\SOFTWARE\Microsoft\PowerShell\1\PowerShellSnapIns);
// the runspace and the commands are the real Windows PowerShell's (InitialSessionState, PowerShell),
// reached where it is installed. Internal: the library's own copy, unseen by the programs that use
// the real PowerShell types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Win32;

namespace System.Management.Automation
{
	internal class PSSnapInException : Exception
	{
		public PSSnapInException(string message) : base(message) { }
	}

	internal class PSSnapInInfo
	{
		public PSSnapInInfo(string name) { Name = name; }

		public string Name { get; private set; }
	}
}

namespace System.Management.Automation.Runspaces
{
	/// <summary>
	/// The snap-ins a runspace is to load.
	/// </summary>
	internal class RunspaceConfiguration
	{
		private const string SnapInsKey = @"SOFTWARE\Microsoft\PowerShell\1\PowerShellSnapIns";

		internal readonly List<string> SnapIns = new List<string>();

		public static RunspaceConfiguration Create()
		{
			return new RunspaceConfiguration();
		}

		/// <summary>
		/// Adds the snap-in registered under the name; a snap-in not registered on this machine
		/// gives null and the exception that says so.
		/// </summary>
		public PSSnapInInfo AddPSSnapIn(string name, out PSSnapInException warning)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SnapInsKey + @"\" + name))
			{
				if (key == null)
				{
					warning = new PSSnapInException(string.Format("The Windows PowerShell snap-in '{0}' is not installed on this machine.", name));
					return null;
				}
			}
			warning = null;
			SnapIns.Add(name);
			return new PSSnapInInfo(name);
		}
	}

	internal static class RunspaceFactory
	{
		/// <summary>
		/// A runspace of the installed Windows PowerShell with the configuration's snap-ins.
		/// </summary>
		public static Runspace CreateRunspace(RunspaceConfiguration configuration)
		{
			InitialSessionState state = InitialSessionState.CreateDefault();
			foreach (string snapIn in configuration.SnapIns)
			{
				object[] arguments = { snapIn, null };
				typeof(InitialSessionState).GetMethod("ImportPSSnapIn").Invoke(state, arguments);
				if (arguments[1] != null)
					throw (Exception)arguments[1];
			}
			Type factory = typeof(Runspace).Assembly.GetType(typeof(Runspace).Namespace + ".RunspaceFactory");
			return (Runspace)factory.GetMethod("CreateRunspace", new[] { typeof(InitialSessionState) }).Invoke(null, new object[] { state });
		}

		/// <summary>
		/// A pipeline of commands to run in the runspace.
		/// </summary>
		public static Pipeline CreatePipeline(this Runspace runspace)
		{
			return new Pipeline(runspace);
		}
	}

	/// <summary>
	/// Commands run one into the next in a runspace; Error holds what they reported without
	/// stopping.
	/// </summary>
	internal class Pipeline
	{
		private readonly Runspace runspace;

		public Pipeline(Runspace runspace)
		{
			this.runspace = runspace;
			Commands = new Collection<Command>();
			Error = new PipelineReader<object>(new object[0]);
		}

		public Collection<Command> Commands { get; private set; }

		public PipelineReader<object> Error { get; private set; }

		public Collection<PSObject> Invoke()
		{
			using (PowerShell shell = PowerShell.Create())
			{
				shell.Runspace = runspace;
				foreach (Command command in Commands)
					shell.Commands.AddCommand(command);
				Collection<PSObject> results = shell.Invoke();
				Error = new PipelineReader<object>(shell.Streams.Error.Cast<object>().ToList());
				return results;
			}
		}
	}

	/// <summary>
	/// The objects a pipeline gave on one of its streams.
	/// </summary>
	internal class PipelineReader<T>
	{
		private readonly List<T> items;

		public PipelineReader(IEnumerable<T> items)
		{
			this.items = items.ToList();
		}

		public int Count { get { return items.Count; } }

		public Collection<T> ReadToEnd()
		{
			return new Collection<T>(items);
		}
	}

	/// <summary>
	/// Runs script text in a runspace.
	/// </summary>
	internal class RunspaceInvoke
	{
		private readonly Runspace runspace;

		public RunspaceInvoke(Runspace runspace)
		{
			this.runspace = runspace;
		}

		public Collection<PSObject> Invoke(string script)
		{
			return Invoke(script, null);
		}

		public Collection<PSObject> Invoke(string script, IEnumerable input)
		{
			IList errors;
			return Invoke(script, input, out errors);
		}

		public Collection<PSObject> Invoke(string script, IEnumerable input, out IList errors)
		{
			using (PowerShell shell = PowerShell.Create())
			{
				shell.Runspace = runspace;
				shell.AddScript(script);
				Collection<PSObject> results = input == null ? shell.Invoke() : shell.Invoke(input);
				errors = shell.Streams.Error.ToList();
				return results;
			}
		}
	}
}
