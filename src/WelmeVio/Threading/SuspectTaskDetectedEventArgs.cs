/*
 * Delegate for events that carry SuspectTargetDetectedEventArgs from a sender.
 */
namespace WelmeVio.Threading {
public delegate void SuspectTargetDetectedEventHandler(object sender, SuspectTargetDetectedEventArgs args);
}
