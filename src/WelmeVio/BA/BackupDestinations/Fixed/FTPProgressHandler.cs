/*
 * Delegate reporting bytes sent so far, along with a caller-supplied state object.
 */
using System;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
	public delegate void FTPProgressHandler(long bytesSent, Object state);
}
