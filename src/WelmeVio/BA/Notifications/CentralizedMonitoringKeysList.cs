/*
 * A keys list that reports its type as CentralizedMonitoring and a Count fixed at one, whatever it
 * holds.
 */
using System;

using WelmeVio.BA.Core;
using WelmeVio.Functional;

namespace WelmeVio.BA.Notifications {
	[Serializable]
	public class CentralizedMonitoringKeysList : KeysListAncestor {
		public CentralizedMonitoringKeysList() {
		}

		public override KeysListType KeysListType {
			get { return KeysListType.CentralizedMonitoring; }
		}

		public override int Count { get { return 1; } }

		public override void Send(Notification notification) {
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
