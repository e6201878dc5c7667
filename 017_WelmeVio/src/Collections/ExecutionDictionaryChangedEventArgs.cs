using System;

namespace WelmeVio.Collections
{
    /// <summary>
    /// The variable whose value an execution dictionary provider has changed.
    /// </summary>
    [Serializable]
    public class ExecutionDictionaryChangedEventArgs : EventArgs
    {
        public readonly ReplaceableVariable DictionaryEntry;

        public ExecutionDictionaryChangedEventArgs(ReplaceableVariable dictionaryEntry)
        {
            DictionaryEntry = dictionaryEntry;
        }
    }
}
