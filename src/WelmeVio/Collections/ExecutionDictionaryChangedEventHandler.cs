/*
 * Handler signature for execution-dictionary change events, with sender and typed arguments.
 */
namespace WelmeVio.Collections
{
    public delegate void ExecutionDictionaryChangedEventHandler(object sender, ExecutionDictionaryChangedEventArgs args);
}
