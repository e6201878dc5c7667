/*
 * Reports whether data is currently available to read.
 */
namespace WelmeVio.IO
{
    public interface IHasDataAvailable
    {
        bool DataAvailable { get; }
    }
}
