/*
 * Type-class style interfaces: unit and bind take the monad type as a parameter, and IMonadPlus
 * refers to itself and requires a parameterless constructor.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace WelmeVio.Functional
{
  //these are the type classes
  public interface IMonad<T>
  {
  }

  public interface IUnit<M, T> where M : IMonad<T>
  {
    M Unit(T x);
  }

  public interface IBind<M1, T1, M2, T2> where M1 : IMonad<T1> where M2 : IMonad<T2>
  {
    M2 Bind(M1 m, Func<T1, M2> f);
  }

  public interface IMonadPlus<M, T> : IMonad<T>, IFunctor<T> where M : IMonadPlus<M, T>, IMonad<T>, new()
  {
    M MPlus(M m);
  }
	
}
