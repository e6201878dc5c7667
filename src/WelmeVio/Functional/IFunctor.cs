using System;

namespace WelmeVio.Functional
{
  //the functor interface
  public interface IFunctor<T>
  {
    IFunctor<U> Map<U>(Func<T, U> f);
  }
}
