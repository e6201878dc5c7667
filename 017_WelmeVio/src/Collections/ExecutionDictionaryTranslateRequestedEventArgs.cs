using System;

namespace WelmeVio.Collections
{
    /// <summary>
    /// A text whose variables a consumer asks to have replaced; the handler sets TranslatedText,
    /// which stays the text itself when nobody handles the request.
    /// </summary>
    [Serializable]
    public class ExecutionDictionaryTranslateRequestedEventArgs : EventArgs
    {
        public readonly string TextToTranslate;
        public readonly string[] IgnoreKeys;
        public string TranslatedText;

        public ExecutionDictionaryTranslateRequestedEventArgs(string textToTranslate, string[] ignoreKeys)
        {
            TextToTranslate = textToTranslate;
            IgnoreKeys = ignoreKeys;
            TranslatedText = textToTranslate;
        }
    }
}
