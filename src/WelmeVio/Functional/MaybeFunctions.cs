/*
 * Adapts Maybe to the IUnit and IBind interfaces: Unit wraps values with Just, and Bind forwards
 * to Maybe's own Bind.
 */
using System;

namespace WelmeVio.Functional {
	[Serializable]
	public class MaybeUnit<T> : IUnit<Maybe<T>, T> {
		public Maybe<T> Unit (T x)
		{
			return Maybe<T>.Just (x);
		}
	}

	[Serializable]
	public class MaybeBind<T1,T2> : IBind<Maybe<T1>, T1, Maybe<T2>, T2> {
		public Maybe<T2> Bind (Maybe<T1> m, Func<T1, Maybe<T2>> f)
		{
			return m.Bind(f);
		}
	}
}
