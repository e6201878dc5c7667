/*
 * Enables or disables Remote Desktop connections through the WMI terminal service setting, then
 * switches the firewall rules for the RDP listening port to match. SetAllowRemoteAccess runs the
 * command on the daemon and returns the names of the updated rules. An exception caught on the
 * daemon side is stored in the command and rethrown to the caller, wrapped in an
 * ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Web;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Commands.Remoting;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.WMI;
using WelmeVio.Win32;
using WelmeVio.Net;
using Microsoft.Win32;

namespace WelmeVio.BA.Daemons.Core.Commands
{
	[Serializable]
	public class ConfigureRemoteDesktopAccessCommand : RemotableCommand
	{
		/// <summary>
		/// Private, so only SetAllowRemoteAccess sets it before the command is sent.
		/// </summary>
		bool _allowRemoteAccess = false;		
		Exception _exception;

		public List<string> FirewallRulesUpdated
		{
			get;
			private set;
		}

		public ConfigureRemoteDesktopAccessCommand()
		{
		}

		protected override void Execute()
		{	
			// Initialized before the try block so a failure never leaves the list null.
			FirewallRulesUpdated = new List<string>();

			try
			{
				dynamic _terminalServiceSetting = new Win32_TerminalServiceSetting();
				_terminalServiceSetting.SetAllowTSConnections(_allowRemoteAccess, true);

				int _rdpListenPort = RegistryKeyEx.GetIntValue(RegistryHive.LocalMachine, @"System\CurrentControlSet\Control\Terminal Server\WinStations\RDP-Tcp", "PortNumber");
				// A zero from the registry falls back to 3389, the standard RDP port.
				if (_rdpListenPort == 0)
				{
					_rdpListenPort = 3389;
				}
				FirewallRulesUpdated = FirewallHelper.Instance.EnableAllRulesForPort(_rdpListenPort, _allowRemoteAccess);
			}
			catch (Exception ex)
			{
				_exception = ex;
			}
		}
	
		public static List<string> SetAllowRemoteAccess(bool allow)
		{
			ConfigureRemoteDesktopAccessCommand _configureCommand = new ConfigureRemoteDesktopAccessCommand();
			_configureCommand._allowRemoteAccess = allow;
			
			// The returned object is the executed copy, which carries _exception and the updated
			// rule list. A null result yields an empty list.
			_configureCommand = FlexibleBADaemonProxy.Instance.Invoke<ConfigureRemoteDesktopAccessCommand>(_configureCommand);
			
			if (_configureCommand != null)
			{
				if (_configureCommand._exception != null)
				{
					throw new ApplicationException("ConfigureRemoteDesktopAccessCommand.SetAllowRemoteAccess", _configureCommand._exception);
				}

				return _configureCommand.FirewallRulesUpdated;
			}

			return new List<string>();
		}
	}
}
