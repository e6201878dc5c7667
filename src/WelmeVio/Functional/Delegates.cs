using System;

namespace WelmeVio.Functional
{
    /// <summary>
    /// Fixpoint combinators: f receives the function being defined, so a lambda can call itself.
    /// </summary>
    public static class Delegates
    {
        public static Func<S, R> Fix<S, R>(Func<Func<S, R>, Func<S, R>> f)
        {
            Func<S, R> g = null;
            g = s => f(g)(s);
            return g;
        }

        public static Func<S1, S2, R> Fix<S1, S2, R>(Func<Func<S1, S2, R>, Func<S1, S2, R>> f)
        {
            Func<S1, S2, R> g = null;
            g = (s1, s2) => f(g)(s1, s2);
            return g;
        }

        /// <summary>
        /// A lazy value defined in terms of itself; f must not force its argument before returning.
        /// </summary>
        public static Lazy<T> Fix<T>(Func<Lazy<T>, Lazy<T>> f)
        {
            Lazy<T> x = null;
            x = new Lazy<T>(() => f(x).Value);
            return x;
        }

        /// <summary>
        /// The action as a function returning Unit, so code written for functions runs it. The
        /// function stays serializable when the action is.
        /// </summary>
        public static Func<Unit> ToFunc(this Action action)
        {
            return new ActionAsFunc(action).Invoke;
        }

        [Serializable]
        private sealed class ActionAsFunc
        {
            private readonly Action action;

            public ActionAsFunc(Action action)
            {
                this.action = action;
            }

            public Unit Invoke()
            {
                action();
                return Unit.Instance;
            }
        }
    }
}
