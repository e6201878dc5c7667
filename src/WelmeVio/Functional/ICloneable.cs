/*
 * Typed, covariant clone contract, required by Store's constructors over ICloneable states.
 */
using System;

namespace WelmeVio.Functional
{
  public interface ICloneable<out T>
  {
    T Clone();
  }
}
