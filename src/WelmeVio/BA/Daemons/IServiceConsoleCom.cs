using System.Collections;
using WelmeVio.BA.Daemons.Core;

// ReSharper disable CheckNamespace

namespace WelmeVio.BA.Daemons
// ReSharper restore CheckNamespace
{
    //This interface allows for services only to be queried for log entries
    public interface IServiceConsoleCom
    {
        ArrayList Content { get; }
        /// <summary>
        /// Call FetchContent when this returns true, then OnContentUpdated raises ContentUpdated.
        /// </summary>
        bool RequiresUpdating();
        void FetchContent();
        void OnContentUpdated();
        event ContentUpdatedEventHandler ContentUpdated;
    }
}
