/*
 * Declares the contracts the poller uses: caches it refreshes and notifies, and fetchers that
 * supply content and its time stamp.
 */
using System;
using System.Collections;
using WelmeVio.BA.Daemons;

namespace PrineRex.Poller
{
    public interface ICache
    {
        void ContentUpdateComplete();
        IServiceConsoleCom GetServiceConsoleCom();
        event RefreshEvent.RefreshEventHandler RefreshMe;
    }

    public interface IContentsFetcher
    {
        void UpdateContent(ArrayList content);
        DateTime GetCurrentTimeStamp();
    }
}
