using System;

namespace WelmeVio
{
    /// <summary>
    /// Runs the given action once when disposed (or finalized); the action is told whether it runs
    /// from Dispose (true) or from the finalizer (false).
    /// </summary>
    public sealed class DisposeAction : DisposableObject
    {
        private readonly Action<bool> action;

        public DisposeAction(Action<bool> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            this.action = action;
        }

        protected override void Cleanup()
        {
            action(Disposing);
        }
    }
}
