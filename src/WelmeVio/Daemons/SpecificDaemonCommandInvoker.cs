/*
 * Invoker bound to one CommandDaemon that picks how each command is run. Daemon commands are first
 * given this daemon, which may run them in place. Otherwise a command is forwarded across remoting
 * when the daemon is a transparent proxy, run directly when the current thread is the daemon's
 * thread, or else queued with Request.
 */
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using System;
using System.Runtime.Remoting;
using System.Threading;

namespace WelmeVio.Daemons
{
    [Serializable]
    public class SpecificDaemonCommandInvoker : ICommandInvoker
    {
        /// <summary>
        /// Not serialized; a deserialized invoker has no daemon.
        /// </summary>
        [NonSerialized]
        private CommandDaemon commandDaemon;

        public SpecificDaemonCommandInvoker(CommandDaemon commandDaemon)
        {
            this.commandDaemon = commandDaemon;
        }

        public ICommandAsyncResult BeginInvoke(ICommand command, AsyncCallback commandAsyncCallback, Object asyncState)
        {
            if (command is IDaemonCommand)
            {
                var daemonCommand = (IDaemonCommand)command;
                // This assignment must come before the IsExecuteNecessary check, because in
                // immediate mode the setter itself executes the command.
                daemonCommand.CommandDaemon = commandDaemon;

                if (!daemonCommand.IsExecuteNecessary)
                {
                    ICommandAsyncResult result = new CommandAsyncResult(command.Guid, commandAsyncCallback, asyncState);
                    result.Complete(command, true); // fake a sync command

                    return result;
                }
            }

            // A transparent proxy means the daemon lives behind remoting. The remotable command is
            // then sent through a RemoteCommandInvoker that obtains the daemon's own remotable
            // invoker.
            if (RemotingServices.IsTransparentProxy(commandDaemon) && command is IRemotableCommand)
            {
                ICommandInvoker remoteInvoker = new RemoteCommandInvoker(
                                                    new ActivatorInstanceConnectionSpecification(),
                                                    (connection) => commandDaemon.GetRemotableInvoker()
                                                );

                return remoteInvoker.BeginInvoke(command as IRemotableCommand, commandAsyncCallback, asyncState);
            }

            // Matching the thread name to the daemon name means the caller already runs on the
            // daemon's thread, so the command is invoked directly instead of being queued.
            if (commandDaemon.Name == Thread.CurrentThread.Name)
            {
                return command.BeginInvoke(commandAsyncCallback, asyncState);
            }

            return commandDaemon.Request(command, commandAsyncCallback, asyncState);
        }

        public ICommand EndInvoke(ICommandAsyncResult result)
        {
            return result.EndInvoke();
        }
    }
}
