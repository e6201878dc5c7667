/*
 * Client-side proxy that turns Volume operations into named ParameterizedVolumeCommand objects and
 * sends them through an ICommandInvoker. A shared instance must be set with SetInstance before
 * GetInstance is used, while other callers can build a separate proxy per invoker. Each operation
 * packs its arguments as named parameters, invokes, and casts the returned command's ReturnValue
 * to int.
 */
using System;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.IO.Remoting
{
    [Serializable]
    public class VolumeRemotingProxy : CommandService
    {
        private static VolumeRemotingProxy StaticInstance;

        #region Static Members

        public static VolumeRemotingProxy GetInstance()
        {
            return GetInstance(false);
        }
        /// <summary>
        /// With dontCauseException true, an unset instance yields null instead of throwing.
        /// </summary>
        public static VolumeRemotingProxy GetInstance(bool dontCauseException)
        {
            if (StaticInstance == null)
            {
                if (dontCauseException)
                {
                    return null;
                }
                throw new InvalidOperationException("Please call SetInstance before calling GetInstance");
            }
            return StaticInstance;
        }

        /// <summary>
        /// Builds a new proxy on every call and leaves the shared instance untouched.
        /// </summary>
        public static VolumeRemotingProxy GetInstance(ICommandInvoker commandInvoker)
        {
            return new VolumeRemotingProxy(commandInvoker);
        }

        public static void SetInstance(ICommandInvoker commandInvoker)
        {
            // Replaces any earlier shared instance.
            StaticInstance = new VolumeRemotingProxy(commandInvoker);
        }

        static VolumeRemotingProxy()
        {
            WelmeVio.Settings.StaticSettings.Load(typeof(VolumeRemotingProxy));
        }
        #endregion

        public VolumeRemotingProxy(ICommandInvoker commandInvoker)
            : base(commandInvoker)
        {
        }


        public int Assign(string volumeToAssign, string pathToAssignTo)
        {
            ParameterizedVolumeCommand command = new ParameterizedVolumeCommand
            (
                "Assign"
                , new CommandParameter("volumeToAssign", volumeToAssign), new CommandParameter("pathToAssignTo", pathToAssignTo)
            );

            // The invoked result replaces the local command, and its ReturnValue must hold a boxed
            // int or the cast throws.
            command = base.Invoke(command);

            return (int)command.ReturnValue;
        }

        public int Unassign(string volumeToUnassign, string pathToUnassign)
        {
            ParameterizedVolumeCommand command = new ParameterizedVolumeCommand
            (
                "Unassign"
                , new CommandParameter("volumeToUnassign", volumeToUnassign), new CommandParameter("pathToUnassign", pathToUnassign)
            );

            command = base.Invoke(command);

            return (int)command.ReturnValue;
        }
    }
}
