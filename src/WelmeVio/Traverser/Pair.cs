/*
 * Immutable two-value tuple with value equality: Equals compares First and then Second,
 * GetHashCode combines them, and == and != call Equals on the left operand. That operand and both
 * stored values must therefore be non-null.
 */
namespace WelmeVio.Traverser
{
	public class Pair<T,U> : System.IEquatable<Pair<T,U>>
    {
        public Pair(T first, U second)
        {
            this.first = first;
            this.second = second;
        }

		public T First
		{
			get { return first; }
		}

		public U Second
		{
			get { return second; }
		}

		public override bool Equals(object other)
		{
		    if (!(other is Pair<T,U>))
		        return false;

			return Equals((Pair<T,U>)other);
		}

		public bool Equals(Pair<T,U> other)
		{
			if (!First.Equals(other.First))
			    return false;
			return Second.Equals(other.Second);
		}

		public override int GetHashCode()
		{
			// For hashes 2 and 5 this gives 2 * 37 + 5 = 79, while the swapped pair gives 5 * 37 +
			// 2 = 187, so order matters.
			return First.GetHashCode() * 37 + Second.GetHashCode();
		}

		public static bool operator ==(Pair<T,U> p1, Pair<T,U> p2)
		{
			return p1.Equals(p2);
		}

		public static bool operator !=(Pair<T,U> p1, Pair<T,U> p2)
		{
			return !p1.Equals(p2);
		}

        private T first;
        private U second;
	}

	public class Pair<T> : Pair<T,T>
	{
		public Pair(T first, T second)
			: base(first, second)
        {
        }
	}
}
