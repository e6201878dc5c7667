/*
 * Drives the TrueCrypt command-line programs. Each public operation builds an argument list from
 * the shared Options, runs the executable that Options resolves, waits for it to exit and returns
 * its exit code as an ErrorCode. Arguments are built as whole "switch value" strings joined with
 * spaces, and values are passed through quote. The child's output and error lines, plus the
 * command line with the password masked, are forwarded through OutputEvent. Mount retries once
 * after clearing the target drive letter, and Create first checks for a conflicting driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Traverser;
using System.Diagnostics;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;

namespace WelmeVio.TrueCrypt
{
	/// <summary>
	/// Values 0 to 33 come straight from the child's exit code in runProcess. Exit codes outside
	/// this list are still cast and returned without a name.
	/// </summary>
	public enum ErrorCode
	{
		[Description("Success")]
		SUCCESS = 0,
		[Description("Operating system error")]
		OS_ERROR = 1,
		[Description("Out of memory")]
		OUTOFMEMORY = 2,
		[Description("Password wrong")]
		PASSWORD_WRONG = 3,
		[Description("Volume format bad")]
		VOL_FORMAT_BAD = 4,
		[Description("Drive not found")]
		DRIVE_NOT_FOUND = 5,
		[Description("Files open")]
		FILES_OPEN = 6,
		[Description("Volume size wrong")]
		VOL_SIZE_WRONG = 7,
		[Description("Compression not supported")]
		COMPRESSION_NOT_SUPPORTED = 8,
		[Description("Password change volume type")]
		PASSWORD_CHANGE_VOL_TYPE = 9,
		[Description("Password change volume version")]
		PASSWORD_CHANGE_VOL_VERSION = 10,
		[Description("Volume seeking")]
		VOL_SEEKING = 11,
		[Description("Volume writing")]
		VOL_WRITING = 12,
		[Description("Files open lock")]
		FILES_OPEN_LOCK = 13,
		[Description("Volume reading")]
		VOL_READING = 14,
		[Description("Driver version")]
		DRIVER_VERSION = 15,
		[Description("New version required")]
		NEW_VERSION_REQUIRED = 16,
		[Description("Cipher init failure")]
		CIPHER_INIT_FAILURE = 17,
		[Description("Cipher init weak key")]
		CIPHER_INIT_WEAK_KEY = 18,
		[Description("Self tests failed")]
		SELF_TESTS_FAILED = 19,
		[Description("Sector size incompatible")]
		SECTOR_SIZE_INCOMPATIBLE = 20,
		[Description("Volume already mounted")]
		VOL_ALREADY_MOUNTED = 21,
		[Description("No free drives")]
		NO_FREE_DRIVES = 22,
		[Description("File open failed")]
		FILE_OPEN_FAILED = 23,
		[Description("Volume mount failed")]
		VOL_MOUNT_FAILED = 24,
		[Description("Invalid device")]
		ERR_INVALID_DEVICE = 25,
		[Description("Access denied")]
		ACCESS_DENIED = 26,
		[Description("Mode init failed")]
		MODE_INIT_FAILED = 27,
		[Description("Don't report")]
		DONT_REPORT = 28,
		[Description("Encryption not completed")]
		ENCRYPTION_NOT_COMPLETED = 29,
		[Description("Parameter incorrect")]
		PARAMETER_INCORRECT = 30,
		[Description("System hidden volume head re-encoding mode wrong")]
		SYS_HIDVOL_HEAD_REENC_MODE_WRONG = 31,
		[Description("Non-system in-place encoding incomplete")]
		NONSYS_INPLACE_ENC_INCOMPLETE = 32,
		[Description("User abort")]
		USER_ABORT = 33,

		// Internal errors (not received from TrueCrypt)
		[Description("Conflicting TrueCrypt device driver installed")]
		CONFLICTING_INSTALL = 999997,
		[Description("Not installed")]
		NOT_INSTALLED = 999998, // TrueCrypt not installed
		[Description("Unknown error")]
		UNKNOWN = 999999
	}
	
	
	public class TrueCryptWrapper
	{
		Options options;
		public TrueCryptWrapper(Options options)
		{
			this.options = options;
		}
		
		public ErrorCode Mount(Path volumePath, string password, char driveLetter)
		{
			List<string> args = getMountArgs(volumePath, password, driveLetter);
			
			ErrorCode ec = runProcess(options.TrueCryptExePath.LogicalPath, args.ToArray());
			// Any failure triggers the retry, including a wrong password, so such a mount runs the
			// program twice.
			if(ec != ErrorCode.SUCCESS)
			{
				// Try removing a stale drive letter, then mount again
				try
				{
					// The letter is first defined and then removed, and its mount point is
					// deleted. Exceptions are ignored, and the second attempt runs regardless.
					Volume.DefineDosDevice(Volume.DefineDosDeviceFlags.NO_BROADCAST_SYSTEM, driveLetter+":", @"C:\");
					Volume.DefineDosDevice(Volume.DefineDosDeviceFlags.REMOVE_DEFINITION, driveLetter+":", null);
					Volume.DeleteVolumeMountPoint(driveLetter+@":\");
				}
				catch
				{
					// No matter; it probably didn't work because there wasn't any messed up drive letter, which would be bad, though.
				}
				ec = runProcess(options.TrueCryptExePath.LogicalPath, args.ToArray());
			}
			
			return ec;
		}
		
		/// <summary>
		/// Returns Nothing when no letter past A and B is free or the mount fails. Only the first character of
		/// the free letter string is used.
		/// </summary>
		public Maybe<char> Mount(Path volumePath, string password)
		{
			// FirstOrDefault gives null when no letter is free, which the check below catches.
			string driveLetter = Volume.GetFreeDriveLetters(Volume.DriveLetterTypes.AllLetters).FirstOrDefault(letter => letter != "A" && letter != "B");
			if(string.IsNullOrEmpty(driveLetter))
			{
				return Maybe<char>.Nothing;
			}
			
			if(Mount(volumePath, password, driveLetter[0]) != ErrorCode.SUCCESS)
			{
				return Maybe<char>.Nothing;
			}
			
			return Maybe<char>.Just(driveLetter[0]);
		}
		
		public ErrorCode Dismount(char driveLetter)
		{
			List<string> args = getDismountArgs(driveLetter);
			return runProcess(options.TrueCryptExePath.LogicalPath, args.ToArray());
		}
		
		public ErrorCode DismountAll()
		{
			List<string> args = getDismountAllArgs();
			return runProcess(options.TrueCryptExePath.LogicalPath, args.ToArray());
		}
		
		public ErrorCode RunFormatWizard()
		{
			return runProcess(options.TrueCryptFormatPath.LogicalPath);
		}
		
		public ErrorCode Create(Path volumePath, string password, ulong size)
		{
			if(!options.AllowInstalledTrueCryptFormat)
			{
				if(options.IsAnotherTrueCryptDeviceDriverInstalled)
				{
					return ErrorCode.CONFLICTING_INSTALL;
				}
			}
			
			List<string> args = getCreateArgs(volumePath, password, size);
			return runProcess(options.TrueCryptFormatPath.LogicalPath, args.ToArray());
		}
		
		public event Action<string> OutputEvent;
		/// <summary>
		/// Raised from startProcess for the echoed command line and from OutputHandler for each
		/// output line, which arrive on the process's reader threads.
		/// </summary>
		void OnOutputEvent(string s)
		{
			if(OutputEvent != null)
			{
				OutputEvent(s);
			}
		}
		
		Process startProcess(string cmd, params string[] args)
		{
			return startProcess(cmd, Maybe<string>.Nothing, args);
		}
		
		Process startProcess(string cmd, Maybe<string> mInput, params string[] args)
		{
			string arguments = string.Join(" ", args);
			
			// Start the child process.
			Process p = new Process();
			p.StartInfo.FileName = cmd;
			p.StartInfo.Arguments = arguments;
			p.StartInfo.CreateNoWindow = true;
			p.StartInfo.UseShellExecute = false;
			// Standard input is redirected only when input is supplied; this loop runs at most
			// once.
			foreach(string _ in mInput)
			{
				p.StartInfo.RedirectStandardInput = true;
			}
			p.StartInfo.RedirectStandardError = true;
			p.StartInfo.RedirectStandardOutput = true;
			// Handlers are attached before Start, and reading begins after it. BeginOutputReadLine
			// and BeginErrorReadLine need the streams redirected and the process started.
			p.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);
			p.ErrorDataReceived += new DataReceivedEventHandler(OutputHandler);
			// The echoed command masks any argument starting with "/password ", so "/password
			// \"abc\"" is shown as "/password \"***\"". The real arguments still carry the
			// password.
			string shownArguments = string.Join(" ", Array.ConvertAll(args, a => a != null && a.StartsWith("/password ") ? "/password \"***\"" : a));
			OnOutputEvent(cmd+" "+shownArguments+"\n");
			
			p.Start();
			
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			
			foreach(string input in mInput)
			{
				// Closing the writer ends the child's input stream once the text is written.
				System.IO.StreamWriter sinWriter = p.StandardInput;
				sinWriter.Write(input);
				sinWriter.Close();
			}
			
			return p;
		}
		
		ErrorCode runProcess(string cmd, params string[] args)
		{
			return runProcess(cmd, Maybe<string>.Nothing, args);
		}
		
		ErrorCode runProcess(string cmd, Maybe<string> mInput, params string[] args)
		{
			try
			{
				// A missing executable is reported as NOT_INSTALLED without starting anything. Any
				// exception from starting or waiting becomes UNKNOWN.
				if(!System.IO.File.Exists(cmd))
				{
					return ErrorCode.NOT_INSTALLED;
				}
				
				Process p = startProcess(cmd, mInput, args);
				
				// Blocks without a timeout until the child exits.
				p.WaitForExit();
				
				return (ErrorCode)p.ExitCode;
			}
			catch
			{
				return ErrorCode.UNKNOWN;
			}
		}
		
		// Handle both stdout and stderr
		void OutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
		{
			// Empty lines are dropped, and so is the null that marks the end of a stream.
			if(!string.IsNullOrEmpty(outLine.Data))
			{
				OnOutputEvent(outLine.Data);
			}
		}
		
		/// <summary>
		/// Wraps s in double quotes so it survives Windows command-line parsing. Backslashes are
		/// counted and written only once the next character is known: before a quote they are
		/// doubled plus one to escape it, before other characters they are kept as is, and at the
		/// end they are doubled so the closing quote stays unescaped. For example, a"b becomes
		/// "a\"b" and C:\v\ becomes "C:\v\\". Null gives "".
		/// </summary>
		static string quote(string s)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append('"');
			int backslashes = 0;
			foreach(char c in s ?? string.Empty)
			{
				if(c == '\\')
				{
					backslashes++;
					continue;
				}
				if(c == '"')
				{
					sb.Append('\\', backslashes * 2 + 1);
				}
				else
				{
					sb.Append('\\', backslashes);
				}
				backslashes = 0;
				sb.Append(c);
			}
			sb.Append('\\', backslashes * 2);
			sb.Append('"');
			return sb.ToString();
		}
		
		/// <summary>
		/// For a volume root, substitutes the volume name reported for that mount point. An empty
		/// result falls back to the logical path.
		/// </summary>
		static string convertVolumePath(Path volumePath)
		{
			if(volumePath.IsVolumeRoot)
			{
				string volumeName = Volume.GetVolumeNameFromMountPoint(volumePath.LogicalPath);
				if(!string.IsNullOrEmpty(volumeName))
					return volumeName;
			}
			return volumePath.LogicalPath;
		}
		
		/// <summary>
		/// The order is /quit, /silent, /force. Mount and dismount use these, but create does not.
		/// </summary>
		List<string> getGeneralArgs()
		{
			List<string> args = new List<string>();
			if(options.Quit)
			{
				args.Add("/quit");
			}
			if(options.Silent)
			{
				args.Add("/silent");
			}
			if(options.Force)
			{
				args.Add("/force");
			}
			
			return args;
		}
		
		List<string> getMountArgs(Path volumePath, string password, char driveLetter)
		{
			List<string> args = getGeneralArgs();
			
			if(options.ReadOnly)
			{
				args.Add("/mountoption readonly");
			}
			if(options.Removable)
			{
				args.Add("/mountoption removable");
			}
			if(options.TimeStamp)
			{
				args.Add("/mountoption timestamp");
			}
			if(options.HeaderBak)
			{
				args.Add("/mountoption headerbak");
			}
			if(options.Recovery)
			{
				args.Add("/mountoption recovery");
			}
			
			// Each mount option gets its own switch, and volume, password and letter always follow
			// them.
			args.Add("/volume "+quote(convertVolumePath(volumePath)));
			args.Add("/password "+quote(password));
			args.Add("/letter "+driveLetter);
			
			return args;
		}
		
		List<string> getDismountArgs(char driveLetter)
		{
			List<string> args = getGeneralArgs();
			args.Add("/dismount "+driveLetter);
			return args;
		}
		
		List<string> getDismountAllArgs()
		{
			List<string> args = getGeneralArgs();
			// The bare /dismount, with no letter, is the only difference from getDismountArgs.
			args.Add("/dismount");
			return args;
		}
		
		List<string> getCreateArgs(Path volumePath, string password, ulong size)
		{
			// Built without getGeneralArgs, so Quit and Force never reach the format program; only
			// Silent does.
			List<string> args = new List<string>();
			
			if(options.Silent)
			{
				args.Add("/silent");
			}
			
			if(options.FileSystem == Options.FileSystemType.NTFS)
			{
				args.Add("/ntfs");
			}
			else if(options.FileSystem == Options.FileSystemType.FAT)
			{
				args.Add("/fat");
			}
			if(options.Dynamic)
			{
				args.Add("/dynamic");
			}
			
			args.Add("/volume "+quote(convertVolumePath(volumePath)));
			args.Add("/password "+quote(password));
			// The size is written in decimal as passed, so 1048576 gives "/size 1048576".
			args.Add("/size "+size);
			
			return args;
		}
	}
}
