/*
 * Declares small property contracts for web service types: a read-only id, last-modified time and
 * deactivation file contents, plus settable error and progress fields for asynchronous work.
 */
using System;
using ServiceStack.ServiceHost;

namespace WelmeVio.BA.WebServices
{
    public interface IHasId<T>
    {
        Id<T> Id
        {
            get;
        }
    }

    internal interface IHasLastModified
    {
        DateTime LastModified
        {
            get;
        }
    }

    internal interface IHasDeactivationFile
    {
        string BaDeactivationRequestFileContents
        {
            get;
        }
    }

    public interface IHasAsyncStatus
    {
        string ErrorMessage
        {
            get;
            set;
        }
        string ErrorCode
        {
            get;
            set;
        }
        AsyncProgressState Progress
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Info must implement both IHasAsyncID and IHasAsyncStatus, so holders expose its error code,
    /// message and progress and can replace it through the setter.
    /// </summary>
    public interface IHasAsyncInfoStatus<TRequest> where TRequest : IHasAsyncID, IHasAsyncStatus
    {
        TRequest Info { get; set; }
    }
}
