/*
 * A mutable holder whose public Value field can be read and assigned by anyone sharing the
 * reference.
 */
namespace WelmeVio.Async
{
    public class Ref<T>
    {
        public T Value;

        public Ref()
        {
        }

        public static Ref<T> From(T value)
        {
            return new Ref<T> { Value = value };
        }
    }
}
