/*
 * Minimal contract for a type that exposes one wrapped Value.
 */
using System.Reflection.Emit;

namespace WelmeVio.Functional
{
  public interface IWrapper<T> {
    T Value { get; }
  }

}
