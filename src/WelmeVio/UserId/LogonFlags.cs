/*
 * Logon flags holding the Win32 LOGON_WITH_PROFILE and LOGON_NETCREDENTIALS_ONLY values.
 */
using System;


namespace WelmeVio.UserId {
[Flags]
public enum LogonFlags {
	LOGON_WITH_PROFILE =0x00000001,
	LOGON_NETCREDENTIALS_ONLY = 0x00000002
}
}
