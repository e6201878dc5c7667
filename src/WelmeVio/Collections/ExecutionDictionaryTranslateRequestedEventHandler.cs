/*
 * Handler signature for translate requests raised by execution-dictionary consumers.
 */
namespace WelmeVio.Collections
{
    public delegate void ExecutionDictionaryTranslateRequestedEventHandler(object sender, ExecutionDictionaryTranslateRequestedEventArgs args);
}
