namespace WelmeVio.Runtime.Remoting
{
    /// <summary>
    /// Handles an event about a connecting end point (such as one being rejected).
    /// </summary>
    public delegate void EndPointEventHandler(object sender, EndPointEventArgs args);
}
