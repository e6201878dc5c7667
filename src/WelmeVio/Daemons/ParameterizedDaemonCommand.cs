/*
 * Parameterized counterpart of DaemonCommand. It carries a service command name and
 * CommandParameters through ParameterizedRemotableCommand and adds the same daemon handling. That
 * means lazy fallback to DefaultDaemon, execution inside the CommandDaemon setter when
 * ExecuteImmediatelyDontRequest is set, and IsExecuteNecessary reporting the inverse of that flag.
 */
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using System;

namespace WelmeVio.Daemons
{
    [Serializable]
    public abstract class ParameterizedDaemonCommand : ParameterizedRemotableCommand, IDaemonCommand
    {
        protected abstract CommandDaemon DefaultDaemon { get; }

        protected bool executeImmediatelyDontRequest;

        public bool ExecuteImmediatelyDontRequest 
        { 
            get { return executeImmediatelyDontRequest; }
            set { executeImmediatelyDontRequest = value; }
        }

        /// <summary>
        /// Excluded from serialization, so after crossing a boundary the getter resolves
        /// DefaultDaemon again.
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

                // In immediate mode, assigning a daemon runs the command right here. The invoker
                // that assigned it then sees IsExecuteNecessary as false.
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
                return !executeImmediatelyDontRequest;
            }
        }

        /// <summary>
        /// The name and parameters go to the base unchanged; daemon state starts unset and is
        /// resolved on first access.
        /// </summary>
        public ParameterizedDaemonCommand(
            String serviceCommandName,
            params CommandParameter[] parameters)
            : base(serviceCommandName, parameters)
        {
        }
    }
}
