/*
 * Describes a parent that exposes its child execution-dictionary providers and its child consumers
 * as two separate enumerable sequences.
 */
using System.Collections.Generic;

namespace WelmeVio.Collections
{
    public interface IExecutionDictionaryClientParent
    {
        IEnumerable<IExecutionDictionaryProvider> ExecutionDictionaryChildProviders { get; }
        IEnumerable<IExecutionDictionaryConsumer> ExecutionDictionaryChildConsumers { get; }
    }
}
