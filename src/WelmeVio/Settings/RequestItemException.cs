/*
 * Wraps an exception raised while handling a settings request item, keeping that item alongside
 * the original error.
 */
using System;

namespace WelmeVio.Settings
{
	[Serializable]
	class RequestItemException : Exception
	{
		SettingsService.RequestItem requestItem;
		public SettingsService.RequestItem RequestItem { get { return requestItem; } }

		/// <summary>
		/// The message is always the same fixed text, so the specifics live in innerException.
		/// </summary>
		public RequestItemException(SettingsService.RequestItem requestItem, Exception innerException) : base("RequestItem exception", innerException)
		{
			this.requestItem = requestItem;
		}
	}
}
