/*
 * Provider that raises ExecutionDictionaryChanged events and returns ReplaceableVariable arrays on
 * request.
 */
namespace WelmeVio.Collections
{
    public interface IExecutionDictionaryProvider
    {
        event ExecutionDictionaryChangedEventHandler ExecutionDictionaryChanged;

        ReplaceableVariable[] GetReplaceableVariables();
    }
}
