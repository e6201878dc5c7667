using System;

using WelmeVio.BA.Core;
using WelmeVio.BA.Core.Email;
using WelmeVio.BA.Notifications.Keys;
using WelmeVio.Cortexiphan;
using WelmeVio.FileSystem.SpecialTypes;
using WelmeVio.RSM.WindowsService.Client;
using WelmeVio.Notifications.CentralMonitoring;
using WelmeVio.Functional;
using WelmeVio.RSM;
using WelmeVio.Functional.Logging;
using WelmeVio.Cortexiphan.Json;
using WelmeVio.BackupEngine.Statuses;
using WelmeVio.BackupEngine;
using WelmeVio.BackupEngine.Activity;
using WelmeVio.BackupEngine.AuxiliaryFeatures;
using WelmeVio.BackupEngine.AuxiliaryFeatures.DAL;
using WelmeVio.BackupEngine.AuxiliaryFeatures.Monitoring;
using WelmeVio.BackupEngine.DataCollection.StatsBankiers;
using WelmeVio.FileSystem.Tools;
using WelmeVio.Notifications.CentralMonitoring.Requests;
using WelmeVio.Communications;

namespace WelmeVio.BA.Notifications {
	/// <summary>
	/// Keys list for central monitoring notifications; Count always reports one key.
	/// </summary>
	[Serializable]
	public class CentralizedMonitoringKeysList : KeysListAncestor {
		public CentralizedMonitoringKeysList() {
		}

		public override KeysListType KeysListType {
			get { return KeysListType.CentralizedMonitoring; }
		}

		/// <summary>
		/// Fixed at one regardless of content, since this list holds no stored keys.
		/// </summary>
		public override int Count { get { return 1; } }

		/// <summary>
		/// Throws for every call, so callers must not route notifications here for sending.
		/// </summary>
		public override void Send(Notification notification) {
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
