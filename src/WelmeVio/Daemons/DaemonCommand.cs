/*
 * Serializable base for commands that run on a particular CommandDaemon. The daemon is resolved
 * lazily, falling back to DefaultDaemon. Setting it runs the command at once when
 * ExecuteImmediatelyDontRequest is set. IsExecuteNecessary then tells an invoker such as
 * SpecificDaemonCommandInvoker that it need not queue the command.
 */
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using System;

namespace WelmeVio.Daemons
{
    [Serializable]
    public abstract class DaemonCommand : RemotableCommand, IDaemonCommand
    {
        protected abstract CommandDaemon DefaultDaemon { get; }

        protected bool executeImmediatelyDontRequest;

        public bool ExecuteImmediatelyDontRequest 
        { 
            get { return executeImmediatelyDontRequest; }
            set { executeImmediatelyDontRequest = value; }
        }

        /// <summary>
        /// Not serialized, so a deserialized command starts with null here and the getter falls
        /// back to DefaultDaemon.
        /// </summary>
        [NonSerialized]
        protected CommandDaemon commandDaemon;

        public virtual CommandDaemon CommandDaemon
        {
            get
            {
                if (commandDaemon == null)
                {
                    commandDaemon = DefaultDaemon;
                }

                return commandDaemon;
            }
            set
            {
                commandDaemon = value;

                // Assigning the daemon is what triggers execution in immediate mode, so the
                // command runs on the assigning thread before any invoker decides whether to
                // request it.
                if (executeImmediatelyDontRequest)
                {
                    Execute();
                }
            }
        }

        public virtual bool IsExecuteNecessary
        {
            get
            {
                // True only when the command was not executed in the setter, so invokers skip the
                // Request for immediate-mode commands.
                return !executeImmediatelyDontRequest;
            }
        }
    }
}
