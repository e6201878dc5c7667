/*
 * Three start choices, with their numbers fixed at 0, 1 and 2.
 */
namespace WelmeVio.HyperVDocumentor.Business
{
    public enum StartActionEnum
    {
        Nothing = 0,
        AutoStartIfRunning = 1,
        AlwaysStart = 2
    }
}
