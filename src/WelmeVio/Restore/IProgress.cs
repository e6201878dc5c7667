/*
 * Progress sink with a contravariant T, so an IProgress<object> can stand in for
 * IProgress<string>.
 */
namespace WelmeVio.Restore
{
    public interface IProgress<in T>
    {
        void Report(T value);
    }
}
