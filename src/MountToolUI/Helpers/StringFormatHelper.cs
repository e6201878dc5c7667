/*
 * Joins text for display: a machine name with its volume in parentheses, or a date with its time.
 */
using System;

using WelmeVio.Core;

namespace MountToolUI.Helpers {
	public class StringFormatHelper {

		static public string GetMachineNameVolumeString(string machineName, string volumeName) {

			return machineName + " (" + volumeName + ")";
		}

		static public string GetDateTimeString(DateTime dateTime) {

			// Padding to eight characters with '0' turns a seven-character time such as "9:05 AM"
			// into "09:05 AM".
			return dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString().PadLeft(8, '0');
		}
	}
}
