/*
 * Event data naming a delegate and the target object it was found to point at, both fixed at
 * construction.
 */
using System;

namespace WelmeVio.Threading
{
	[Serializable]
	public class SuspectTargetDetectedEventArgs : EventArgs
	{
		public readonly Delegate Delegate;
		public readonly Object Target;
		public SuspectTargetDetectedEventArgs( Delegate deleg, Object target )
		{
			this.Delegate = deleg;
			this.Target = target;
		}
	}
}
