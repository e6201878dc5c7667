/*
 * A lens maps a whole T to a store focused on one U inside it.
 */
namespace WelmeVio.Functional
{
  public delegate Store<T, U> Lens<T, U>(T t);
}
