/*
 * Contract with one parameterless Initialize method for implementers.
 */
namespace WelmeVio.Core
{
    public interface IDynamicInitializer
    {
        void Initialize();
    }
}
