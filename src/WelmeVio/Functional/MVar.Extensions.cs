/*
 * Extension forwarders that copy a sequence of MVars into an array and call the matching static
 * method on MVar<T>. TakeOrThrow takes one value and passes it to TryThrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Functional
{
  public static class MVar
  {

    public static T TakeAny<T>(this IEnumerable<MVar<T>> vs)
    {
      return MVar<T>.TakeAny(vs.ToArray());
    }

    public static ICollection<T> TakeAll<T>(this IEnumerable<MVar<T>> vs)
    {
      return MVar<T>.TakeAll(vs.ToArray());
    }

    public static IEnumerable<T> TakeEach<T>(this IEnumerable<MVar<T>> vs)
    {
      return MVar<T>.TakeEach(vs.ToArray());
    }

    public static T TakeOrThrow<E, T>(this MVar<Either<E, T>> v) where E : Exception
    {
      return v.Take().TryThrow<E, T>();
    }

    public static void TakeOrThrow<E>(this MVar<Maybe<E>> v) where E : Exception
    {
      v.Take().TryThrow<E>();
    }
			
  }
}
