/*
 * Event data carrying one mountable drive, set in the constructor and exposed through a
 * getter-only property.
 */
using System;
using System.Windows.Forms;

using WelmeVio.Traverser;
using WelmeVio.FileCatalogue;

using MountToolLib;

namespace MountToolUI.MountedDriveList {
	public class MountedDriveEventArgs : EventArgs {

		/// <summary>
		/// Assigned only in the constructor, so it keeps that value for the object's lifetime.
		/// </summary>
		IMountableDrive mountableDrive;

		public MountedDriveEventArgs(IMountableDrive  mountableDrive) {

			this.mountableDrive=mountableDrive;
		}

		public IMountableDrive MountableDrive { 

			get {

				return mountableDrive;
			}
		}
	}
}
