/*
 * Monoid-style contract: Add combines this value with another and returns the result.
 */
namespace WelmeVio.Functional
{
  public interface IMonoid<T>
  {
    T Add(T other);
  }
}
