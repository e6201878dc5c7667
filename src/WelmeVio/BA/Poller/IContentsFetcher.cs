/*
 * Receives fetched content as an untyped ArrayList and reports the current timestamp.
 */
using System;
using System.Collections;

namespace WelmeVio.BA.Poller {
	public interface IContentsFetcher {
		void UpdateContent( ArrayList content );
		DateTime GetCurrentTimeStamp();
	}
}
