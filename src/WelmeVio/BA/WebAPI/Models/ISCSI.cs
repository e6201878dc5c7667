/*
 * Settings for an iSCSI portal: the known targets, the chosen target and path, a disconnect flag,
 * and a username and secret.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models
{
	public class ISCSI
	{
		public string Portal { get; set; }
		public List<string> Targets { get; set; }
		public string Path { get; set; }
		public string Target { get; set; }
		public bool Disconnect { get; set; }
        public string Username { get; set; }
        public string Secret { get; set; }
	}
}
