using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace WelmeVio.Rsync
{
	/// <summary>
	/// Runs the package's ssh on its own, outside an rsync transfer: puts this machine's public
	/// key into a host's ~/.ssh/authorized_keys so later transfers log in with the key.
	/// </summary>
	public class RsyncSSHWrapper
	{
		readonly RsyncPackage package;

		public RsyncSSHWrapper(RsyncPackage package)
		{
			this.package = package;
		}

		/// <summary>
		/// Appends the public key to the user's authorized_keys on the host, unless it is there
		/// already. A password, when given, is answered to ssh through SSH_ASKPASS; else ssh asks
		/// on its console. The message holds what ssh wrote, for a failure.
		/// </summary>
		public bool SendKey(PPKey key, string hostName, string userName, uint port, string password, out string message)
		{
			FileInfo publicKey = key.GetPublicKeyFile();
			if (publicKey == null || !publicKey.Exists)
			{
				message = "No public key to send";
				return false;
			}
			string keyText = File.ReadAllText(publicKey.FullName).Trim();
			string command = "umask 077; mkdir -p ~/.ssh && touch ~/.ssh/authorized_keys && (grep -qxF '" + keyText + "' ~/.ssh/authorized_keys || echo '" + keyText + "' >> ~/.ssh/authorized_keys)";

			var args = new StringBuilder();
			if (port != 0)
				args.Append("-p ").Append(port).Append(' ');
			args.Append("-o UserKnownHostsFile=\"").Append(key.GetKnownHostsFilePath()).Append("\" ");
			args.Append("-o StrictHostKeyChecking=accept-new ");
			args.Append(string.IsNullOrEmpty(userName) ? hostName : userName + "@" + hostName);
			args.Append(" \"").Append(command).Append('"');

			string askPass = null;
			var process = new Process();
			process.StartInfo.FileName = package.SshPath;
			process.StartInfo.Arguments = args.ToString();
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.RedirectStandardError = true;
			try
			{
				if (!string.IsNullOrEmpty(password))
				{
					askPass = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".sh");
					File.WriteAllText(askPass, "#!/bin/sh\necho '" + password.Replace("'", "'\\''") + "'\n");
					process.StartInfo.EnvironmentVariables["SSH_ASKPASS"] = askPass;
					process.StartInfo.EnvironmentVariables["SSH_ASKPASS_REQUIRE"] = "force";
					process.StartInfo.EnvironmentVariables["DISPLAY"] = "none";
				}
				process.Start();
				var output = process.StandardOutput.ReadToEndAsync();
				var error = process.StandardError.ReadToEndAsync();
				process.WaitForExit();
				message = (output.Result + error.Result).Trim();
				return process.ExitCode == 0;
			}
			catch (Exception e)
			{
				message = e.Message;
				return false;
			}
			finally
			{
				if (askPass != null && File.Exists(askPass))
					File.Delete(askPass);
			}
		}
	}
}
