using System;

namespace WelmeVio
{
    /// <summary>
    /// Disposable base of the classes that are not handed across contexts. It keeps the dispose
    /// pattern of ContextBoundDisposableObject: subclasses override Cleanup and call
    /// ExceptionIfDisposed before work.
    /// </summary>
    [Serializable]
    public abstract class DisposableObject : ContextBoundDisposableObject
    {
    }
}
