/*
 * Three stop choices, with their numbers fixed at 0, 1 and 2.
 */
namespace WelmeVio.HyperVDocumentor.Business
{

    public enum StopActionEnum
    {
        TurnOff = 0,
        SaveMachineState = 1,
        ShutdownGuestOS = 2
    }
}
