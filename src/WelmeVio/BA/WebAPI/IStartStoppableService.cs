namespace WelmeVio.BA.WebAPI
{
    /// <summary>
    /// A service that can be started as well as stopped.
    /// </summary>
    public interface IStartStoppableService : IStoppableService
    {
        void Start();
    }
}
