/*
 * Declares a consumer that raises TranslateRequested events for its dictionary.
 */
namespace WelmeVio.Collections
{
    public interface IExecutionDictionaryConsumer
    {
        event ExecutionDictionaryTranslateRequestedEventHandler TranslateRequested;
    }
}
