using System;

namespace WelmeVio.ErrorHandling
{
    /// <summary>
    /// An exception that names its reason with a fixed id.
    /// </summary>
    public interface IExceptionWithReasonId
    {
        Guid ReasonId { get; }
    }
}
