/*
 * Client-side proxy that turns a service method name plus CommandParameters into a
 * FlexibleParameterizedDaemonCommand and runs it through the inherited CommandService invoker. Two
 * delegates supply the behaviour: one finds the service object for a command and one picks the
 * daemon. BuildCommand passes both delegates into every command it creates. The synchronous Invoke
 * copies out-parameter values back onto the caller's parameter objects; BeginInvoke does not.
 */
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Logging;
using System;
using System.Collections.Generic;

namespace WelmeVio.Daemons
{
    [Serializable]
    public class FlexibleDaemonProxy : CommandService
    {
        private GetCommandDaemonAction getCommandDaemonAction;
        private GetServiceAction getServiceAction;

        /// <summary>
        /// Points both delegates at this instance's own GetService and GetDefaultCommandDaemon;
        /// those methods detect that self-reference and do not call it.
        /// </summary>
        protected FlexibleDaemonProxy(ICommandInvoker commandInvoker)
            : base(commandInvoker)
        {
            this.getServiceAction = new GetServiceAction(GetService);
            this.getCommandDaemonAction = new GetCommandDaemonAction(GetDefaultCommandDaemon);
        }

        /// <summary>
        /// Chains to the protected constructor and then overwrites its default delegates. Passing
        /// null for getServiceAction makes every GetService call throw.
        /// </summary>
        public FlexibleDaemonProxy(ICommandInvoker commandInvoker, GetServiceAction getServiceAction, GetCommandDaemonAction getCommandDaemonAction)
            : this(commandInvoker)
        {
            this.getServiceAction = getServiceAction;
            this.getCommandDaemonAction = getCommandDaemonAction;
        }

        public virtual Object Invoke(String serviceMethodName, params CommandParameter[] parameters)
        {
            return Invoke(ParameterizedDaemonCommandOptions.None, serviceMethodName, parameters);
        }

        protected virtual FlexibleParameterizedDaemonCommand BuildCommand(ParameterizedDaemonCommandOptions options, String serviceMethodName, CommandParameter[] parameters)
        {
            var command = new FlexibleParameterizedDaemonCommand(getServiceAction, getCommandDaemonAction, serviceMethodName, parameters);

            // Each option is a bit flag; for example, passing both flags sets both properties to
            // true, and None leaves both false.
            command.ExecuteImmediatelyDontRequest = (options & ParameterizedDaemonCommandOptions.ExecuteImmediatelyDontRequest) != 0;
            command.IsRemoteReturnValue = (options & ParameterizedDaemonCommandOptions.IsRemoteReturnValue) != 0;

            return command;
        }

        public virtual Object Invoke(ParameterizedDaemonCommandOptions options, String serviceMethodName, params CommandParameter[] parameters)
        {
            EventLog.LogDebugVerbose("IPC", "FlexibleDaemonProxy.Invoke - Enter", String.Format("Called for {0}", serviceMethodName));

            var command = BuildCommand(options, serviceMethodName, parameters);

            command = Invoke<FlexibleParameterizedDaemonCommand>(command);

            // Out values are matched by parameter name against the caller's original array. Find
            // returns the first match, so if two parameters share a name, only the first receives
            // the value.
            var parameterList = new List<CommandParameter>(parameters);

            foreach (CommandParameter parameter in command)
            {
                if (parameter.IsOut)
                {
                    parameterList.Find(p => p.Name == parameter.Name).SetOutputValue(parameter.Value);
                }
            }

            EventLog.LogDebugVerbose("IPC", "FlexibleDaemonProxy.Invoke - Exit", String.Format("For {0}", serviceMethodName));

            return command.ReturnValue;
        }


        public virtual ICommandAsyncResult BeginInvoke(AsyncCallback commandAsyncCallback, Object asyncState, String serviceMethodName, params CommandParameter[] parameters)
        {
            return BeginInvoke(commandAsyncCallback, asyncState, ParameterizedDaemonCommandOptions.None, serviceMethodName, parameters);
        }

        public virtual ICommandAsyncResult BeginInvoke(AsyncCallback commandAsyncCallback, Object asyncState, ParameterizedDaemonCommandOptions options, String serviceMethodName, params CommandParameter[] parameters)
        {
            EventLog.LogDebugVerbose("IPC", "FlexibleDaemonProxy.BeginInvoke - Enter", String.Format("Called for {0}", serviceMethodName));

            FlexibleParameterizedDaemonCommand command = BuildCommand(options, serviceMethodName, parameters);

            var asyncResult = base.BeginInvoke(command, commandAsyncCallback, asyncState);

            EventLog.LogDebugVerbose("IPC", "FlexibleDaemonProxy.BeginInvoke - Exit (success)", String.Format("For {0}", serviceMethodName));

            return asyncResult;
        }

        public virtual CommandDaemon GetDefaultCommandDaemon()
        {
            // The second condition catches the delegate set by the protected constructor when it
            // is bound to this class's own method. Calling it would re-enter this method without
            // end, so null is returned and the command falls back to its own default daemon
            // handling.
            if (getCommandDaemonAction == null
                || (ReferenceEquals(getCommandDaemonAction.Target, this) && getCommandDaemonAction.Method.DeclaringType == typeof(FlexibleDaemonProxy)))
            {
                return null;
            }

            return getCommandDaemonAction();
        }

        public virtual Object GetService(IDaemonCommand daemonCommand)
        {
            // The same self-reference test as GetDefaultCommandDaemon. Here the service is
            // required, so the method throws instead of returning null.
            if (getServiceAction == null
                || (ReferenceEquals(getServiceAction.Target, this) && getServiceAction.Method.DeclaringType == typeof(FlexibleDaemonProxy)))
            {
                throw new NotSupportedException("Cannot run a FlexibleDaemonProxy without a getServiceAction");
            }

            return getServiceAction(daemonCommand);
        }

        public override bool CheckIsAlive()
        {
            try
            {
                // Sends a call with an empty method name; any exception along the way, including
                // from the service, counts as not alive.
                Invoke("");
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
