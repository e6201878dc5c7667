using System;

namespace WelmeVio.Functional
{
	/// <summary>
	/// Either a Left value (by convention the failure, e.g. the exception from
	/// <see cref="EitherExtensions.Catch{T}(Func{T})">Catch</see>) or a Right value (the result).
	/// </summary>
	[Serializable]
	public struct Either<L, R>
	{
		private readonly bool isRight;
		private readonly L left;
		private readonly R right;

		private Either(bool isRight, L left, R right)
		{
			this.isRight = isRight;
			this.left = left;
			this.right = right;
		}

		public static Either<L, R> Left(L x)
		{
			return new Either<L, R>(false, x, default(R));
		}

		public static Either<L, R> Right(R x)
		{
			return new Either<L, R>(true, default(L), x);
		}

		public U Match<U>(Func<L, U> left, Func<R, U> right)
		{
			return isRight ? right(this.right) : left(this.left);
		}
	}

	public static class EitherExtensions
	{
		/// <summary>
		/// Runs f; its result becomes a Right, an exception it throws a Left.
		/// </summary>
		public static Either<Exception, T> Catch<T>(this Func<T> f)
		{
			try
			{
				return Either<Exception, T>.Right(f());
			}
			catch (Exception e)
			{
				return Either<Exception, T>.Left(e);
			}
		}

		/// <summary>
		/// Returns the Right value, or throws the Left exception.
		/// </summary>
		public static T TryThrow<E, T>(this Either<E, T> e) where E : Exception
		{
			return e.Match<T>(l => { throw l; }, r => r);
		}
	}

	public static partial class MaybeExtensions
	{
		/// <summary>
		/// Runs a; an exception of type E it throws comes back as a Just, success as Nothing. Other
		/// exceptions pass through.
		/// </summary>
		public static Maybe<E> Catch<E>(this Action a) where E : Exception
		{
			try
			{
				a();
				return Maybe<E>.Nothing;
			}
			catch (E e)
			{
				return Maybe<E>.Just(e);
			}
		}
	}
}
