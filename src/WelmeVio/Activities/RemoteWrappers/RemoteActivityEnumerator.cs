/*
 * Walks a remote child enumerator and a local one in lockstep. Every step advances the local
 * enumerator too, and the local result or item is used only when the remote call throws. Items
 * from the remote side are passed through RemoteActivityWrapper.Wrap, so callers receive wrappers
 * rather than raw proxies.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WelmeVio.Activities.RemoteWrappers
{
	[Serializable()]
	public class RemoteActivityEnumerator : IEnumerator
	{

		#region RemoteActivityEnumerator variables

		private IEnumerator wrappedEnumerator;
		private IEnumerator fallbackEnumerator;

		#endregion // RemoteActivityEnumerator variables

		#region RemoteActivityEnumerator constructors

		public RemoteActivityEnumerator(IEnumerator wrappedEnumerator, IEnumerator fallbackEnumerator)
		{
			this.wrappedEnumerator = wrappedEnumerator;
			this.fallbackEnumerator = fallbackEnumerator;
		}

		#endregion // RemoteActivityEnumerator constructors

		#region RemoteActivityEnumerator methods

		public object Current
		{
			get
			{
				try
				{
					object rawActivity = wrappedEnumerator.Current;
					return RemoteActivityWrapper.Wrap((Activity) rawActivity);
				}
				catch (Exception exc)
				{
					RemoteActivityWrapper.HandleRemoteException(exc, true);
					// The local value is read only on failure, since the local side may hold fewer children.
					return fallbackEnumerator.Current;
				}
			}
		}

		/// <summary>
		/// The local enumerator advances on every call, so both positions stay aligned. For
		/// example, with 3 remote and 2 local children, the third call returns true from the remote
		/// side even though the local side returned false. If the remote side throws, the local
		/// result is returned instead.
		/// </summary>
		public bool MoveNext()
		{
			bool localMoveSuccess = fallbackEnumerator.MoveNext();

			try
			{
				return wrappedEnumerator.MoveNext();
			}
			catch (Exception exc)
			{
				RemoteActivityWrapper.HandleRemoteException(exc, true);
				return localMoveSuccess;
			}
		}

		/// <summary>
		/// Both enumerators go back to the start, so they stay aligned for the next MoveNext.
		/// </summary>
		public void Reset()
		{
			fallbackEnumerator.Reset();

			try
			{
				wrappedEnumerator.Reset();
			}
			catch (Exception exc)
			{
				RemoteActivityWrapper.HandleRemoteException(exc, true);
			}
		}

		#endregion // RemoteActivityEnumerator methods
	}
}
