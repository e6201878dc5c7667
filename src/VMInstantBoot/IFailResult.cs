/*
 * Declares a contract for results that expose an error message.
 */
#pragma warning disable CS8632
#pragma warning disable RCS1037 // Remove trailing white-space.

namespace VMInstantBoot
{
    public interface IFailResult
    {
        string Error { get; }
    }
}
