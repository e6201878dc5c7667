/*
 * Signals content update completion, gives console access and raises RefreshMe.
 */
using WelmeVio.BA.Daemons;
using PrineRex.Poller;

namespace WelmeVio.BA.Poller {
	public interface ICache {
		void ContentUpdateComplete();
		IServiceConsoleCom GetServiceConsoleCom();
		event RefreshEvent.RefreshEventHandler RefreshMe;
	}
}
