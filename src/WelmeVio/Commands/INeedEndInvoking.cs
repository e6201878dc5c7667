/*
 * Marks objects that expose one parameterless EndInvoke method.
 */
namespace WelmeVio.Commands
{
    public interface INeedEndInvoking
    {
        void EndInvoke();
    }
}
