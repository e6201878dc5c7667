/*
 * Restores Exchange mailbox backups in one of two ways: it copies the archived PST files into a
 * folder tree, or it runs exbackup.exe once per generated ini file to import them into a server.
 * GetTasks builds one MailboxRestoreTask per chosen mailbox from the catalogue's serialized
 * Exchange metadata, and attaches start information unless the destination is a path. DoRestore
 * picks the route. For a specific server it may first raise MailboxMatcherEvent through
 * tryMatchMailboxes, whose result replaces the task array. Import progress comes from the tool's
 * standard output; per-mailbox counts and the task outcome come from the log file written next to
 * each ini file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using WelmeVio.Activities;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupEngines.Daemons.Core;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Exmerge;
using WelmeVio.BA.Exmerge.Exbackup;
using WelmeVio.BA.IO.ExchangePicker;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.BA.BackupDestinations.Fixed.Exmerge;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.Commands;
using WelmeVio.IO;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.HelperApplications;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Restore.RestoreDestination.Controls.Exchange;
using WelmeVio.Traverser;
using WelmeVio.UserId;

using DateTime = WelmeVio.DateTimeEx;
using Path = WelmeVio.Traverser.Path;
using EventLog = WelmeVio.Logging.EventLog;
using Activity = WelmeVio.Activities.Activity;

namespace WelmeVio.Restore
{
	public class MailboxRestorer : Restorer, IUseClientAccessServerRole, INetOnlyID
	{
		/// <summary>
		/// Display names returned by GetRestoreDestinationTypeName for the three destination types
		/// this restorer offers.
		/// </summary>
		[LocalizedSetting] public static string lsOriginalLocationName = "Original server:";
		[LocalizedSetting] public static string lsAlternateServerName = "Alternate server:";
		[LocalizedSetting] public static string lsAlternatePathName = "PST export path:";

		/// <summary>
		/// The verification argument on each marked string equals the number of format placeholders
		/// it holds.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsLOG_Error01 = "Error: {0}";

		[LocalizedSetting] public static string lsLOG_FailedToStartProcess = "Failed to start process";
		[LocalizedSetting] public static string lsLOG_NoItemsFound = "No item satisfiying the restore criteria has been found.";
		[LocalizedSetting] public static string lsLOG_SomeItemsRestored = "Some items have not been successfully restored.";

		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsLOG_Processing01 = "Processing: {0}";

		[LocalizedSetting, LocalizedSettingVerification(2)]
		public static string lsLOG_Restoring02 = "Restoring: {0} to {1}";

		[LocalizedSetting] public static string lsLOG_Completed = "-Completed";

		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsLOG_ErrorParsingOutput01 = "Error parsing restore output. {0}";

		[LocalizedSetting, LocalizedSettingVerification(2)]
		public static string lsLOG_Copied02 = "Copied {0} to {1}";

		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsLOG_CreatedDir01 = "Created directory: {0}";

		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsLOG_MailboxName01 = "Mailbox name: {0}";

		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsLOG_Processed01 = "\tProcessed {0}";

		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsLOG_SuccessfullyRestored01 = "\tSuccessfully restored {0} items";

		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string lsLOG_FailedToRestore01 = "\tFailed to restore {0} items.";

		/// <summary>
		/// Deserialized job metadata that supplies the server list, the PST format, the client
		/// access server name and the NetOnly credentials.
		/// </summary>
		private MailboxJobRestoreInfo mailboxJobRestoreInfo;
		private ExbackupWrapper exbackupWrapper = null;
		/// <summary>
		/// Set before each task's ini files run, so IsNetOnlyIDRequired can answer for that task's
		/// mailbox.
		/// </summary>
		private MailboxRestoreTask currentRestoreTask = null;
		private List<Path> iniFileGeneratedList = new List<Path>();
		/// <summary>
		/// Fallback credentials returned by Logon when the destination is not a
		/// SpecificServerRestoreDestination.
		/// </summary>
		private LogonUPD logon = null;
		/// <summary>
		/// Set only when the matcher event had a subscriber. DoRestore reads it so a match that was
		/// completed and not cancelled is not asked for again.
		/// </summary>
		private bool mailboxMatcherCalled = false;
		private string clientAccessServerName = null;
		private string netOnlyIDDomain;
		private string netOnlyIDUserName;
		private string netOnlyIDPassword;
		/// <summary>
		/// Empty means no temporary PST folder is in use, and GetRestoredPathFromOriginal then
		/// returns original paths unchanged.
		/// </summary>
		private Path pstTempPath = Path.Empty;
		private Dictionary<Path, Path> tempPathMap = new Dictionary<Path, Path>();
		public static readonly string PublicFolderRestoreDirectoryName = @"PublicFolders";
		/// <summary>
		/// Minimum time between progress reports while exbackup runs.
		/// </summary>
		private static TimeSpan ssActivityUpdateInterval = TimeSpan.FromSeconds(2);
		public MailboxRestorer(RestoreSelections selections)
			: base(selections)
		{
			// The metadata must load first, because the client access server name and the NetOnly
			// settings below are read from it. Each setter trims the value and stores null as an
			// empty string.
			mailboxJobRestoreInfo = MailboxJobRestoreInfo.LoadFromSerializedData(selections.Traverser.FileCatalogue.ExchangeMetadataXML);
			RestoreDestination = new OriginalRestoreDestination();

			logon = new LogonUPD(false);

			ClientAccessServerName = this.mailboxJobRestoreInfo.ClientAccessServerName;
			NetOnlyIDDomain = this.mailboxJobRestoreInfo.NetOnlyIDDomain;
			NetOnlyIDUserName = this.mailboxJobRestoreInfo.NetOnlyIDUserName;
			NetOnlyIDPassword = this.mailboxJobRestoreInfo.NetOnlyIDPassword;
		}
		/// <summary>
		/// Loads the localized values into the ls fields once per process, before any instance uses
		/// them.
		/// </summary>
		static MailboxRestorer() {
			LocalizedSettings.Load(typeof(MailboxRestorer));
		}
		/// <summary>
		/// Returns the system ANSI code page. It decodes both exbackup's standard output and its
		/// log file.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern int GetACP();

		public ExchangeMailboxSelections MailboxSelections { get { return selections.MailboxSelections; } }

		public Path PstTempPath {
			get { return pstTempPath; }
			set { pstTempPath = value; }
		}

		/// <summary>
		/// With an inner restorer, the PSTs are already at restored locations, so no temporary
		/// copies are made.
		/// </summary>
		private bool CopyPstToTempDirBeforeImport { get { return InnerRestorer == null; } }

		/// <summary>
		/// Created on first use and reused for every line read afterwards.
		/// </summary>
		private ExbackupWrapper ExbackupWrapper {
			get {
				if (null == exbackupWrapper) {
					exbackupWrapper = new ExbackupWrapper();
				}
				return exbackupWrapper;
			}
		}

		/// <summary>
		/// An alternate-server destination carries its own logon. Every other destination uses the
		/// field built in the constructor.
		/// </summary>
		public LogonUPD Logon {
			get {
				if (RestoreDestination is SpecificServerRestoreDestination) return (RestoreDestination as SpecificServerRestoreDestination).ServerLogon;
				return logon;
			}
		}

		/// <summary>
		/// Whitespace-only input becomes empty, so the IsNullOrEmpty checks in the restore loops
		/// treat it as "no client access server".
		/// </summary>
		public virtual string ClientAccessServerName {
			get { return this.clientAccessServerName; }
			set { this.clientAccessServerName = (value ?? string.Empty).Trim(); }
		}

		public virtual bool IsNetOnlyIDRequired {
			get {
				// this guard condition is required to allow us to take advantage of
				// this virtual method in the constructor
				// Do not remove it!
				var isPublicFolders = false;
				if (null != currentRestoreTask && currentRestoreTask.Mailbox != null) {
					isPublicFolders = currentRestoreTask.Mailbox.IsPublicFolders;
				}
				if (isPublicFolders) return false;

				return !string.IsNullOrEmpty(netOnlyIDUserName);
			}
		}
		public virtual string NetOnlyIDDomain {
			get { return this.netOnlyIDDomain; }
			set { this.netOnlyIDDomain = (value ?? "").Trim(); }
		}
		public virtual string NetOnlyIDUserName {
			get { return this.netOnlyIDUserName; }
			set { this.netOnlyIDUserName = (value ?? "").Trim(); }
		}
		public virtual string NetOnlyIDPassword {
			get { return this.netOnlyIDPassword; }
			set { this.netOnlyIDPassword = (value ?? "").Trim(); }
		}
		/// <summary>
		/// Builds credentials only when IsNetOnlyIDRequired is true. For a public folder task this
		/// yields Nothing even if a user name is stored.
		/// </summary>
		public virtual Maybe<LogonUPD> RemoteLogon {
			get {
				if (IsNetOnlyIDRequired) {
					return new LogonUPD(NetOnlyIDUserName, NetOnlyIDPassword, NetOnlyIDDomain);
				}
				return Maybe<LogonUPD>.Nothing;
			}
		}

		public sealed override bool ExtractionRequired { get { return false; } }

		/// <summary>
		/// Runs the inner restorer before any import, so the PST files exist at the paths that
		/// GetRestoredPathFromOriginal maps to.
		/// </summary>
		protected override void PreRestoreHook() {
			if (InnerRestorer == null) return;
			InnerRestorer.Restore();
		}

		/// <summary>
		/// Recursively removes PstTempPath after an inner-restorer run. Any deletion error is
		/// swallowed.
		/// </summary>
		protected override void PostRestoreHook() {
			if (InnerRestorer == null) return;
			try {
				Directory.Delete(PstTempPath.LogicalPath, true);
			} catch { }
		}

		/// <summary>
		/// For a path destination it sums the byte length of every matching PST and counts the
		/// files; the first exception stops the loop and returns the partial sum. Otherwise items
		/// stays 0 and the result is a unit count, for example 3 tasks give 4.
		/// </summary>
		public override ulong GetRestoreSize(out int items) {
			items = 0;
			if (RestoreDestination is SpecificPathRestoreDestination) {
				ulong size = 0UL;
				try {
					foreach (RestoreTask task in Tasks) {
						MailboxRestoreTask mrt = task as MailboxRestoreTask;
						foreach (var pst in mrt.MatchingOutputs) {
							var f = new System.IO.FileInfo(pst.PstPath);
							size += (ulong)f.Length;
							items += 1;
						}
					}
				} catch { };
				return size;
			} else {
				// Don't know how to add e.g. 2GB per mailbox, so just add 1 for each mailbox
				return (ulong)Tasks.Length + 1UL; // 1 is for 'catalogue'
			}
		}

		/// <summary>
		/// Overridden to indicated this plugin does not use standard traversal.
		/// </summary>
		public override Traverser.Traverser BackupLocationTraverser { get { return new EmptyTraverser(); } }
		/// <summary>
		/// Overridden to indicated the backup catalogue is represented as a temporary directory.
		/// </summary>
		protected override bool backupCataloguePathIsTemporary { get { return true; } }

		/// <summary>
		/// The filter never needs a backup path, since this restorer does no standard traversal.
		/// </summary>
		protected override bool FilterRequiresBackupPath { get { return false; } }

		/// <summary>
		/// No connection check is made here; it reports success with no details.
		/// </summary>
		public override bool TestConnection(out IEnumerable<string> notUsedErrorDetails) {
			notUsedErrorDetails = Enumerable.Empty<string>();
			return true;
		}

		/// <summary>
		/// A path destination is a plain file copy. Original and alternate server destinations go
		/// through exbackup.
		/// </summary>
		protected override void DoRestore(IVssRestoreManager vssRestoreManager) {
			if (RestoreDestination is SpecificPathRestoreDestination) {
				restoreToPath();
			} else {
				// The temp name becomes a directory only when PSTs are copied before import. The
				// same name is deleted after the run, following a two-second pause, with errors
				// ignored.
				var testFile = Preferences.BasicPreferences.GetInstance().GetTempFileName("MR01");
				if (CopyPstToTempDirBeforeImport) {
					pstTempPath = Path.FromString(testFile);
					Directory.CreateDirectory(testFile);
				}

				if (RestoreDestination is SpecificServerRestoreDestination) {
					// Matching runs if it never ran, or if the last run was cancelled. A second
					// cancel ends every task as Cancelled and restores nothing.
					if (!mailboxMatcherCalled || (mailboxMatcherCalled && mailboxMatcherEventArgs.Cancel)) {
						tryMatchMailboxes(false);
						if (null != mailboxMatcherEventArgs && mailboxMatcherEventArgs.Cancel) {
							// New handling of cancel
							foreach (RestoreTask task in tasks) {
								OnEndTask(task, TreeReplicator.TaskOutcome.Cancelled);
							}
							return;
						}
					}
				}

				doRestoreViaStandardProcess();

				if (CopyPstToTempDirBeforeImport) {
					System.Threading.Thread.Sleep(2000);
					try {
						Directory.Delete(testFile, true);
					} catch { }
				}
			}
		}

		/// <summary>
		/// Copies each task's matching PSTs to the alternate path as &lt;path&gt;\&lt;mailbox name
		/// or PublicFolders&gt;\&lt;period&gt;.pst. The return value counts files copied, not
		/// mailboxes.
		/// </summary>
		private int restoreToPath() {
			int mailboxesRestored = 0;
			SpecificPathRestoreDestination r = RestoreDestination as SpecificPathRestoreDestination;
			string restorepath = r.AlternatePath.LogicalPath;
			Directory.CreateDirectory(r.AlternatePath.LogicalPath);

			foreach (RestoreTask task in Tasks) {
				OnStartTask(task);
				OnLogMessage(string.Format(lsLOG_Restoring02, task.RestoreFromDescription, task.RestoreToDescription));
				TreeReplicator.TaskOutcome taskOutcome = TreeReplicator.TaskOutcome.Succeeded;
				MailboxRestoreTask currentTask = task as MailboxRestoreTask;
				// An exception fails only the current task, after logging it. Files already copied
				// for that task stay, and later tasks still run.
				try {
					// get restore path
					string targetpath;
					if (currentTask.Mailbox.IsPublicFolders) {
						targetpath = System.IO.Path.Combine(restorepath, PublicFolderRestoreDirectoryName);
					} else {
						targetpath = System.IO.Path.Combine(restorepath, currentTask.Mailbox.Mailbox.Name);
					}

					Directory.CreateDirectory(targetpath);
					OnLogMessage(string.Format(lsLOG_CreatedDir01, targetpath));
					Dictionary<GroupingPeriod, int> dictGrpOccurences = new Dictionary<GroupingPeriod, int>();


					// iterate pst files to restore to location
					foreach (MailboxOutputRestoreInfo pst in currentTask.MatchingOutputs) {
						// The first file for a period stores 0 and gets no suffix. Repeats are
						// numbered, so three outputs for one period become P.pst, P(1).pst and
						// P(2).pst, where P is Period.ToString().
						if (dictGrpOccurences.ContainsKey(pst.Period)) {
							dictGrpOccurences[pst.Period]++;
						} else {
							dictGrpOccurences[pst.Period] = 0;
						}
						string destFileName = pst.Period.ToString();
						int grpOccurence = dictGrpOccurences[pst.Period];
						if (grpOccurence > 0) {
							destFileName += "(" + grpOccurence.ToString() + ")";
						}
						destFileName += ".pst";
						string destinationFileName = System.IO.Path.Combine(targetpath, destFileName);

						// Restoring is reported with the destination path and restored with the
						// source path, both with the source file's byte length.
						ulong sizeBytes = (ulong)new System.IO.FileInfo(pst.PstPath).Length;
						OnItemRestoring(Path.FromString(destinationFileName), sizeBytes);
						// An existing file with the same name is overwritten.
						File.Copy(pst.PstPath, destinationFileName, true);
						OnLogMessage(string.Format(lsLOG_Copied02, pst.PstPath, destinationFileName));
						OnItemRestored(Path.FromString(pst.PstPath), sizeBytes);

						mailboxesRestored++;
					}
				} catch (Exception ex) {
					taskOutcome = TreeReplicator.TaskOutcome.Failed;
					OnLogMessage(ex.ToString() + "\n" + ex.StackTrace);
				} finally {
					OnEndTask(task, taskOutcome);
				}
			}

			return mailboxesRestored;
		}

		/// <summary>
		/// Without an inner restorer but with a temp folder, each call nests the file under a new
		/// folder named by GetRandomFileName inside pstTempPath, so equal file names from different
		/// outputs do not clash. A path-based inner restorer maps the path itself. Any other inner
		/// restorer, or no temp folder, leaves the path as it is.
		/// </summary>
		private Path GetRestoredPathFromOriginal(Path originalPath) {
			if (InnerRestorer == null) {
				// Original path were saved in temp directory
				if (pstTempPath.IsEmpty) return originalPath; // for unit tests
				var localPath = new Path.Component(PathHandler.GetRandomFileName("MR02"));
				return pstTempPath.Construct(localPath).Construct(originalPath.FileName);
			} else {
				PathBasedRestorer pathbased = InnerRestorer as PathBasedRestorer;
				if (pathbased == null) return originalPath;
				return pathbased.RestorePathFromOriginalPath(originalPath);
			}
		}

		/// <summary>
		/// For each task it runs exbackup once per ini file produced by EnumerateIniFilenames,
		/// which is given the path mapper and the client access server flag. Output is fed to the
		/// parser while the process runs, then the log file decides the outcome.
		/// </summary>
		private void doRestoreViaStandardProcess() {
			int mailboxesRestored = 0;
			foreach (MailboxRestoreTask task in Tasks) {
				OnStartTask(task);
				OnLogMessage(string.Format(lsLOG_Restoring02, task.RestoreFromDescription, task.RestoreToDescription));
				TreeReplicator.TaskOutcome taskOutcome = TreeReplicator.TaskOutcome.Succeeded;
				currentRestoreTask = task;
				// The client access server replaces the mailbox server only for ordinary
				// mailboxes, never for public folders.
				bool isClientAccessServerNameAvailable = !string.IsNullOrEmpty(ClientAccessServerName) && !task.Mailbox.IsPublicFolders;
				try {
					foreach (Path iniFilePath in task.EnumerateIniFilenames(GetRestoredPathFromOriginal, isClientAccessServerNameAvailable)) {
						
						// start the process
						ExbackupParser exbackupParser = new ExbackupParser();
						var serverName = isClientAccessServerNameAvailable ? ClientAccessServerName : task.StartInfo.ExchangeServer.Name;
						ExbackupProgress progress = new ExbackupProgress(task.StartInfo.ExecutionKey, serverName, "Quarterly");

						string currentMbxName = task.Mailbox.IsPublicFolders ? MailboxTreeLeaf.lsPublicFolders : task.Mailbox.Mailbox.Name;

						// The size argument here is the number of tasks finished so far, not a
						// byte count.
						OnItemRestoring(Path.FromRelativePath(currentMbxName), (ulong)mailboxesRestored);
						OnLogMessage(string.Format(lsLOG_Processing01, iniFilePath.LogicalPath));
						// Copies each source PST to its mapped temp path, creating the parent
						// folder and overwriting. The copies are deleted after this ini file's
						// run.
						if (CopyPstToTempDirBeforeImport) {
							foreach (KeyValuePair<Path, Path> kvp in task.TempPathMap) {
								Directory.CreateDirectory(kvp.Value.Parent.LogicalPath);
								File.Copy(kvp.Key.LogicalPath, kvp.Value.LogicalPath, true);
							}
						}

						int codePage = GetACP();
						Encoding encoding = Encoding.GetEncoding(codePage);

						Process process = null;
						StreamReader processStandardOutput = null;
						bool processStarted = false;

						// The NetOnly branch starts the tool through StartProcess with
						// network-only credentials and reads its output from the returned file
						// handle. An invalid handle throws from the last Win32 error. The debug
						// log masks the password.
						if (IsNetOnlyIDRequired) {
							var cmdLine = string.Format("\"{0}\" \"{1}\"", ExBackupRestoreExePath, iniFilePath.LogicalPath);
							EventLog.LogDebug(
								"MailboxRestorer",
								string.Format(
									"Running Exbackup via NetOnly, passing userDomain '{0}', userName '{1}', userPassword '{2}', command-line '{3}'",
									NetOnlyIDDomain,
									NetOnlyIDUserName,
									"********",
									cmdLine));

							SafeFileHandle processOutputFile = null;
							var processId = StartProcess.CreateProcessWithNetOnly(cmdLine, NetOnlyIDDomain, NetOnlyIDUserName, NetOnlyIDPassword, out processOutputFile);
							if (processOutputFile.IsInvalid) {
								Marshal.ThrowExceptionForHR(Marshal.GetLastWin32Error());
							}

							processStarted = true;
							process = Process.GetProcessById(processId);
							FileStream fs = new FileStream(processOutputFile, FileAccess.Read);
							processStandardOutput = new StreamReader(fs, encoding);
						}
						else {
							// The direct launch runs hidden in the ini file's folder, with the
							// quoted ini path as its only argument and standard output redirected
							// in the ANSI code page.
							process = new Process();
							process.EnableRaisingEvents = false;
							process.StartInfo.CreateNoWindow = true;
							process.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
							process.StartInfo.FileName = ExBackupRestoreExePath;
							process.StartInfo.WorkingDirectory = iniFilePath.Parent.LogicalPath;
							process.StartInfo.Arguments = "\"" + iniFilePath.LogicalPath + "\"";

							process.StartInfo.UseShellExecute = false;
							process.StartInfo.RedirectStandardOutput = true;
							process.StartInfo.StandardOutputEncoding = encoding;
							processStarted = process.Start();
							processStandardOutput = process.StandardOutput;
						}

						// If the tool did not start, the task is marked Failed, and the loop moves
						// on to the task's next ini file.
						if (processStarted && process != null && processStandardOutput != null) {
							var processLineReader = new SerializingLineBasedStreamReader(encoding, processStandardOutput);
							var processOutput = (TextReader)processLineReader;
							var lastProgressUpdate = System.DateTime.MinValue;
							bool gotReadOp = false;
							string nextLineToProcess = null;

							// Polls until the process exits. Each pass reads at most one line;
							// when nothing is read it sleeps 250 ms. Progress is pushed at most
							// every two seconds, and because lastProgressUpdate starts at MinValue
							// the first pass always reports. A read or parse error ends polling
							// early, but the remaining output is still drained below.
							while (!process.HasExited) {
								process.Refresh();
								try {
									gotReadOp = ExbackupWrapper.ReadLine(processOutput, out nextLineToProcess);
								} catch (Exception ex) {
									OnLogMessage(string.Format(lsLOG_ErrorParsingOutput01, ex.ToString()));
									break;
								}

								// Stops as soon as no line was available and the process has
								// already exited, instead of sleeping once more.
								if (!gotReadOp && process.HasExited) {
									break;
								}

								if (gotReadOp && null != nextLineToProcess) {
									try {
										exbackupParser.Parse(nextLineToProcess);
									} catch (Exception ex) {
										OnLogMessage(string.Format(lsLOG_ErrorParsingOutput01, ex.ToString()));
										break;
									}
									nextLineToProcess = null;
								} else {
									System.Threading.Thread.Sleep(250);
								}

								var elapsedSinceLastProgressUpdate = DateTime.Now - lastProgressUpdate;
								if (elapsedSinceLastProgressUpdate > ssActivityUpdateInterval) {
									lastProgressUpdate = DateTime.Now;
									progress.Update(exbackupParser);
									OnItemRestored(Path.FromRelativePath(currentMbxName), (ulong)mailboxesRestored);
								}
							}

							// Signals the reader that no more data will arrive, then drains the
							// buffered lines. A final line handed back with a false result is
							// still parsed. Errors here are logged, not thrown.
							processLineReader.SignalCompletion();
							try {
								while ((gotReadOp = ExbackupWrapper.ReadLine(processOutput, out nextLineToProcess))) {
									exbackupParser.Parse(nextLineToProcess);
									nextLineToProcess = null;
									progress.Update(exbackupParser);
								}
								if (!string.IsNullOrEmpty(nextLineToProcess)) {
									exbackupParser.Parse(nextLineToProcess);
									progress.Update(exbackupParser);
								}
							} catch (Exception ex) {
								OnLogMessage(string.Format(lsLOG_ErrorParsingOutput01, ex.ToString()));
							}

							// ForceFinish closes any open parser state. The finally still pushes
							// progress, but an exception from ForceFinish reaches the outer catch
							// and fails the task.
							try {
								exbackupParser.ForceFinish();
							} finally {
								progress.Update(exbackupParser);
							}

							// The result counts come from the tool's own log file next to the ini
							// file, not from the parsed standard output; this call throws when
							// items failed or none were processed, which sets the task outcome
							// here, and the task's remaining ini files still run.
							try {
								logRestoreResults(getLogFilePathFromIniFilePath(iniFilePath), codePage);
							} catch (NoItemsProcessedException) {
								OnLogMessage(lsLOG_NoItemsFound);
								if (taskOutcome == TreeReplicator.TaskOutcome.Succeeded)
									taskOutcome = TreeReplicator.TaskOutcome.MinorWarnings;
							} catch (ItemsFailedToRestoreException) {
								OnLogMessage(lsLOG_SomeItemsRestored);
								if (taskOutcome != TreeReplicator.TaskOutcome.Failed)
									taskOutcome = TreeReplicator.TaskOutcome.MajorWarnings;
							}

							// Only the copied files are removed here, with errors ignored. The
							// temp directory itself is removed by DoRestore.
							if (CopyPstToTempDirBeforeImport) {
								foreach (KeyValuePair<Path, Path> kvp in task.TempPathMap) {
									try {
										File.Delete(kvp.Value.LogicalPath);
									} catch { }
								}
							}
							
							OnLogMessage(lsLOG_Completed);
						} else {
							OnLogMessage(lsLOG_FailedToStartProcess);
							taskOutcome = TreeReplicator.TaskOutcome.Failed;
						}
					}
					// Counts a finished task once, after all its ini files.
					OnItemRestored(Path.Empty, (ulong)++mailboxesRestored);
				} catch (Exception ex) {
					OnLogMessage(string.Format(lsLOG_Error01, ex.Message));
					taskOutcome = TreeReplicator.TaskOutcome.Failed;
				} finally {
					OnEndTask(task, taskOutcome);
				}
			}
		}
		private void doRestoreViaService() {
			int mailboxesRestored = 0;

			foreach (MailboxRestoreTask task in Tasks) {
				OnStartTask(task);
				OnLogMessage(string.Format(lsLOG_Restoring02, task.RestoreFromDescription, task.RestoreToDescription));
				TreeReplicator.TaskOutcome taskOutcome = TreeReplicator.TaskOutcome.Succeeded;
				currentRestoreTask = task;
				bool isClientAccessServerNameAvailable = !string.IsNullOrEmpty(ClientAccessServerName) && !task.Mailbox.IsPublicFolders;
				try {
					foreach (Path iniFilePath in task.EnumerateIniFilenames(GetRestoredPathFromOriginal, isClientAccessServerNameAvailable)) {
						OnLogMessage(string.Format(lsLOG_Processing01, iniFilePath.LogicalPath));

						// run the activity
						Activity act = null;
						ExbackupProgress progress = null;
						ActivityChangedEventHandler aceh = new ActivityChangedEventHandler(delegate(object sender, ActivityEventArgs args) {
							progress = args.SafeActivity.Detail as ExbackupProgress;
						});
						try {
							if (CopyPstToTempDirBeforeImport) {
								foreach (KeyValuePair<Path, Path> kvp in task.TempPathMap) {
									Directory.CreateDirectory(kvp.Value.Parent.LogicalPath);
									File.Copy(kvp.Key.LogicalPath, kvp.Value.LogicalPath, true);
								}
							}

							var creds = Logon;

							int pid = StartProcess.CreateProcessAsUser(ExbackupWrapper.ExePath,
								"\"" + iniFilePath.LogicalPath + "\"",
								creds.Username,
								creds.Password,
								creds.Domain, false, true, new StartProcess.WELL_KNOWN_SID_TYPE[] { });

							if (pid > 0) {
								Process p = Process.GetProcessById(pid);
								while (!p.HasExited) {
									if (!p.WaitForExit(1000)) {
										// try to hook up to the thing
										if (null == act) {
											try {
												act = FlexibleBADaemonProxy.Instance.Activities.FetchActivityByKey(iniFilePath.FileName.Name);
												Activity[] acts = FlexibleBADaemonProxy.Instance.Activities.ListActiveActivities();
												if (act != null) {
													FlexibleBADaemonProxy.Instance.ActivitySubscriptions.SubscribeToActivity(
														act.Guid,
														act.Key,
														Command.StaticClientID,
														null,
														null,
														aceh,
														null);
												}
											} catch {
												act = null;
											}
										}

										OnItemRestored(task.Mailbox.IsPublicFolders ? Path.FromRelativePath("PublicFolders") : Path.FromRelativePath(task.Mailbox.Mailbox.Name), 0);
									}
								}

								logRestoreResults(getLogFilePathFromIniFilePath(iniFilePath), GetACP());
							} else {
								OnLogMessage(lsLOG_FailedToStartProcess);
								taskOutcome = TreeReplicator.TaskOutcome.Failed;
							}
						} catch (NoItemsProcessedException) {
							OnLogMessage(lsLOG_NoItemsFound);
							taskOutcome = TreeReplicator.TaskOutcome.MinorWarnings;
						} catch (ItemsFailedToRestoreException) {
							OnLogMessage(lsLOG_SomeItemsRestored);
							taskOutcome = TreeReplicator.TaskOutcome.MajorWarnings;
						} catch (System.Reflection.TargetInvocationException ex) {
							OnLogMessage(string.Format(lsLOG_Error01, ex.InnerException != null ? ex.InnerException.Message : ex.Message));
							taskOutcome = TreeReplicator.TaskOutcome.Failed;
						} catch (Exception ex) {
							OnLogMessage(string.Format(lsLOG_Error01, ex.Message));
							taskOutcome = TreeReplicator.TaskOutcome.Failed;
						} finally {
							try {
								FlexibleBADaemonProxy.Instance.ActivitySubscriptions.UnsubscribeFromActivity(
									act.Guid, 
									act.Key,
									Command.StaticClientID, 
									null, 
									null, 
									aceh,
									null);
							} catch {
							}

							if (CopyPstToTempDirBeforeImport) {
								foreach (KeyValuePair<Path, Path> kvp in task.TempPathMap) {
									try {
										File.Delete(kvp.Value.LogicalPath);
									} catch { }
								}
							}
						}
					}
					OnItemRestored(Path.Empty, (ulong)++mailboxesRestored);
				} finally {
					OnEndTask(task, taskOutcome);
				}
			}
		}
		/// <summary>
		/// Looks for exbackup.exe in the application base directory, or in its parent when that
		/// directory is named "tests" in any letter case.
		/// </summary>
		private static string ExBackupRestoreExePath {
			get {
				var currDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
				if (currDir.Name.ToLower() == "tests") {
					currDir = currDir.Parent; // get back to normal binary location
				}
				return System.IO.Path.Combine(currDir.FullName, "exbackup.exe");
			}
		}

		public override RestoreDestinationType[] GetRestoreDestinationTypes() {
			return new RestoreDestinationType[] {
													RestoreDestinationType.OriginalLocation,
													RestoreDestinationType.AlternateServer,
													RestoreDestinationType.AlternatePath
												};
		}

		public override string GetRestoreDestinationTypeName(RestoreDestinationType restoreDestinationType) {
			switch (restoreDestinationType) {
				case RestoreDestinationType.OriginalLocation:
					return lsOriginalLocationName;
				case RestoreDestinationType.AlternateServer:
					return lsAlternateServerName;
				case RestoreDestinationType.AlternatePath:
					return lsAlternatePathName;
				default:
					return base.GetRestoreDestinationTypeName(restoreDestinationType);
			}
		}

		/// <summary>
		/// Populates the array of MailboxToRestore objects
		/// </summary>
		protected override RestoreTask[] GetTasks() {
			// Each selection's server is matched to the metadata by case-insensitive name. An
			// unknown server throws ApplicationException and no tasks are returned.
			List<MailboxRestoreTask> tasksList = new List<MailboxRestoreTask>();
			foreach (ExchangeMailboxSelection mailboxSel in MailboxSelections.Selections) {
				string mailboxServerName = mailboxSel.ServerInfo.Name;
				MailboxServerRestoreInfo mailboxServerRestoreInfo = null;
				foreach (var mailboxesPerServer in mailboxJobRestoreInfo.Servers) {
					if (string.Compare(mailboxesPerServer.Server.Name, mailboxServerName, true) == 0) {
						mailboxServerRestoreInfo = mailboxesPerServer;
						break;
					}
				}
				if (mailboxServerRestoreInfo == null) {
					throw new ApplicationException("Cannot find ServerInfo of " + mailboxServerName);
				}
				MailboxRestoreInfo[] mailboxes = mailboxServerRestoreInfo.GetOverallMailboxes();
				MailboxRestoreInfo[] mailboxesToRestore = WorkOutMailboxesToRestore(mailboxSel.SelectedMailboxes, mailboxes, mailboxSel.SelectionType);
				foreach (MailboxRestoreInfo mailboxRestoreInfo in mailboxesToRestore) {
					MailboxRestoreTask mailboxToRestore = new MailboxRestoreTask(
								mailboxRestoreInfo,
								mailboxSel.MinDateTime,
								mailboxSel.MaxDateTime,
								this,
								serverMailboxes);
					// Tasks for a path destination have no StartInfo, which the file-copy route
					// never reads.
					if (RestoreDestination is SpecificPathRestoreDestination) {
						// no startinfo needed
					} else {
						var si = new ExbackupStartInformation();
						si.ExbackupAction = ExbackupAction.Restore;
						si.ClientAccessServerName = this.mailboxJobRestoreInfo.ClientAccessServerName;
						ExchangeServer server = mailboxToRestore.DestinationServer;
						si.ExchangeServer = server.ServerInfo;
						si.MailboxOutputRestoreInfos = mailboxToRestore.MatchingOutputs;
						if (null != mailboxToRestore.DestinationMailbox) {
							si.DestinationMailbox = mailboxToRestore.DestinationMailbox;
						}
						Path basePathOffDestination = Path.Empty;
						// The target root is set only if pstTempPath was already set when the
						// tasks were built.
						if (!pstTempPath.IsEmpty) {
							si.TargetRootDirectory = pstTempPath.LogicalPath;
						}
						si.LogMemoryUsage = false;
						si.StartDate = mailboxSel.MinDateTime;
						si.EndDate = mailboxSel.MaxDateTime;
						// The archive format chosen for the job picks the MAPI the import loads:
						// Exchange MAPI writes the Exchange ANSI archives, Outlook MAPI the others.
						switch (mailboxJobRestoreInfo.PSTFormat) {
							case TargetPSTFormat.ExchangeANSI: si.MapiType = MAPILoadingType.Exchange; break;
							case TargetPSTFormat.OutlookUnicode: si.MapiType = MAPILoadingType.Outlook; break;
							case TargetPSTFormat.OutlookANSI: si.MapiType = MAPILoadingType.Outlook; break;
							default: si.MapiType = MAPILoadingType.Exchange_Outlook; break;
						}
						// The import overwrites, keeps the originals on the server and logs each
						// item.
						si.WriteMode = WriteMode.Overwrite;
						si.DeleteOriginalFromServer = false;
						si.LogEachItem = true;
						si.ExecutionPhase = "Restore";
						// The key ties the run to the catalogue's job id and the Exchange mailbox
						// product type.
						si.ExecutionKey = new ExecutionKey(Catalogue.JobID, (int)WelmeVio.BA.Licensing.BAProductType.ExchangeMailbox);
						mailboxToRestore.StartInfo = si;
					}
					tasksList.Add(mailboxToRestore);
				}
			}
			return tasksList.ToArray();
		}
		/// <summary>
		/// IncludeAll returns every mailbox and ignores the selection. ExcludeSelected returns the
		/// overall list minus the selected ones, compared with List.Contains. Any other type
		/// returns the selection. With overall A, B, C and B selected, exclude gives A and C, and
		/// include gives B. An element of selected that is not a MailboxRestoreInfo throws
		/// InvalidCastException in the cast loop.
		/// </summary>
		private MailboxRestoreInfo[] WorkOutMailboxesToRestore(IList selected, MailboxRestoreInfo[] overall, ExchangeMailboxSelection.MailboxSelectionType selectionType) {
			List<MailboxRestoreInfo> mailboxlist = new List<MailboxRestoreInfo>();
			foreach (MailboxRestoreInfo m in selected) {
				mailboxlist.Add(m);
			}
			if (selectionType == ExchangeMailboxSelection.MailboxSelectionType.ExcludeSelected) {
				List<MailboxRestoreInfo> unselected = new List<MailboxRestoreInfo>();
				foreach (MailboxRestoreInfo m in overall) {
					if (!mailboxlist.Contains(m)) unselected.Add(m);
				}
				return unselected.ToArray();
			} else if (selectionType == ExchangeMailboxSelection.MailboxSelectionType.IncludeAll) {
				return overall;
			}
			return mailboxlist.ToArray();
		}

		private ExbackupProgress ParseExbackupRestoreLog(string logFilePath, int codePage) {
			Encoding encoding = Encoding.GetEncoding(codePage);
			var executionKey = new ExecutionKey("2", (int)WelmeVio.BA.Licensing.BAProductType.ExchangeMailbox);
			ExbackupProgress progress = new ExbackupProgress(executionKey, "DUMMY", "Quaterly");
			ExbackupParser exbackupParser = new ExbackupParser();
			string line = null;
			int opCount = 0;
			if (!File.Exists(logFilePath)) {
				throw new ExbackupRestoreLogNotFoundException(logFilePath);
			}
			using (StreamReader reader = new StreamReader(logFilePath, encoding, false)) {
				TextReader processOutput = reader;
				do {
					line = processOutput.ReadLine();
					if (null != line) {
						opCount++;
						exbackupParser.Parse(line);
						if (50 == opCount) {
							opCount = 0;
							progress.Update(exbackupParser);
						}
					}
				} while (null != line);
				exbackupParser.ForceFinish();
				progress.Update(exbackupParser);
			}
			return progress;
		}

		/// <summary>
		/// Logs a block per completed mailbox, skipping unknown ones, and adds up their counts.
		/// Failures are checked first: 10 processed with 2 failed throws
		/// ItemsFailedToRestoreException. Zero processed with no failures throws
		/// NoItemsProcessedException, as does a log holding only unknown mailboxes.
		/// </summary>
		private void logRestoreResults(string logFilePath, int codePage) {
			var restoreResults = ParseExbackupRestoreLog(logFilePath, codePage);
			long countFail = 0, countSuccess = 0, countTotal = 0;
			foreach (var m in restoreResults.MailboxesCompleted) {
				if (!m.IsUnknown) {
					var sb = new StringBuilder();
					sb.AppendFormat(lsLOG_MailboxName01, m.MailboxName); sb.AppendLine();
					sb.AppendFormat(lsLOG_Processed01, m.ItemsProcessedCount); sb.AppendLine();
					sb.AppendFormat(lsLOG_SuccessfullyRestored01, m.ItemsSuccessfulCount); sb.AppendLine();
					sb.AppendFormat(lsLOG_FailedToRestore01, m.ItemsFailedCount); sb.AppendLine();
					countFail += m.ItemsFailedCount; countSuccess += m.ItemsSuccessfulCount; countTotal += m.ItemsProcessedCount;
					OnLogMessage(sb.ToString());
				}
			}
			if (countFail > 0) throw new ItemsFailedToRestoreException();
			if (0 == countTotal) throw new NoItemsProcessedException();
		}

		/// <summary>
		/// Swaps the ini file's extension for .log in the same folder. For example, C:\tmp\job.ini
		/// gives C:\tmp\job.log, and a root folder such as C:\ gets no second backslash.
		/// </summary>
		private string getLogFilePathFromIniFilePath(Path path) {
			string fullpath = path.LogicalPath;
			string folderpath = System.IO.Path.GetDirectoryName(fullpath);
			string filenamewithoutext = System.IO.Path.GetFileNameWithoutExtension(fullpath);
			return folderpath + (folderpath.EndsWith(@"\") ? "" : @"\") + filenamewithoutext + ".log";
		}

		/// <summary>
		/// Lets a caller show the matcher even when no mailbox is known to need a destination.
		/// </summary>
		public void LaunchMailboxMatcher(bool forceLaunch) {
			tryMatchMailboxes(forceLaunch);
		}

		/// <summary>
		/// Public folders are never matched and always kept. A mailbox task with no destination is
		/// added as not to be restored. It returns false, leaving the tasks untouched, when there
		/// are no mailbox tasks or the handler cancels.
		/// </summary>
		private bool tryMatchMailboxes(bool forceLaunch) {
			mailboxMatcherInfo = new MailboxMatcherInfo();
			bool needsMailboxDestination = false;
			// work out which, if any mailboxes need to be matched.
			foreach (RestoreTask task in Tasks) {
				MailboxRestoreTask mrt = task as MailboxRestoreTask;
				if (!mrt.Mailbox.IsPublicFolders) {
					if (null == mrt.DestinationMailbox) {
						mailboxMatcherInfo.AddTaskNoRestore(mrt);
					} else {
						mailboxMatcherInfo.AddTask(mrt, mrt.DestinationMailbox);
						if (null == mrt.DestinationMailbox) {
							needsMailboxDestination = true;
						}
					}
				}
			}
			MailboxMatcherInfo info = mailboxMatcherInfo;

			// ABORT IF THERE ARE NO MAILBOX TASKS
			if (mailboxMatcherInfo.TaskCount == 0) return false;

			// The event is raised only when forced or when a destination is found missing.
			// Otherwise the collected info is applied as is.
			if ((forceLaunch || needsMailboxDestination)) {
				OnMailBoxMatcherEvent(mailboxMatcherInfo, serverMailboxes);
				if (mailboxMatcherEventArgs.Cancel) {
					return false;
				} else {
					// A handler may return different info through the event arguments, and that
					// info decides which tasks survive.
					info = mailboxMatcherEventArgs.MailboxMatcherInfo;
				}
			}

			List<RestoreTask> newTasks = new List<RestoreTask>();
			foreach (RestoreTask task in Tasks) {
				MailboxRestoreTask mrt = task as MailboxRestoreTask;
				if (mrt.Mailbox.IsPublicFolders) {
					newTasks.Add(task);
				} else {
					if (info.ShouldRestoreMailbox(mrt)) {
						mrt.DestinationMailbox = info.GetDestinationMailbox(mrt);
						mrt.StartInfo.DestinationMailbox = mrt.DestinationMailbox;
						newTasks.Add(mrt);
					}
				}
			}
			// Replaces the task array, so mailboxes dropped here are not restored and are not
			// ended as tasks.
			tasks = newTasks.ToArray();
			return true;
		}

		public event EventHandler<MailboxMatcherEventArgs> MailboxMatcherEvent;
		/// <summary>
		/// The arguments are created even with no subscriber, so callers can always read Cancel
		/// afterwards. mailboxMatcherCalled is set only when a handler actually runs.
		/// </summary>
		protected void OnMailBoxMatcherEvent(MailboxMatcherInfo info, MailboxDictionary mailboxes) {
			mailboxMatcherEventArgs = new MailboxMatcherEventArgs(info, mailboxes);
			if (MailboxMatcherEvent != null) {
				mailboxMatcherCalled = true;
				MailboxMatcherEvent(this, mailboxMatcherEventArgs);
			}
		}

		MailboxMatcherInfo mailboxMatcherInfo;
		MailboxMatcherEventArgs mailboxMatcherEventArgs;

		/// <summary>
		/// Passed to every task built in GetTasks and to the matcher event.
		/// </summary>
		MailboxDictionary serverMailboxes = new MailboxDictionary();

		/// <summary>
		/// The options control is bound to this restorer.
		/// </summary>
		public override Control GetRestoreOptionsControl() {
			return new MailboxRestorerOptions(this);
		}
		/// <summary>
		/// For an alternate server, the returned control is handed this restorer through its iCAS
		/// member, if the control is a SpecificServerDestinationControl.
		/// </summary>
		public override IRestoreDestinationControl GetRestoreDestinationControl(RestoreDestinationType restoreDestinationType) {
			IRestoreDestinationControl irdc = base.GetRestoreDestinationControl(restoreDestinationType);
			if (RestoreDestinationType.AlternateServer == restoreDestinationType) {
				SpecificServerDestinationControl ssdc = irdc as SpecificServerDestinationControl;
				if (null != ssdc) {
					ssdc.iCAS = this;
				}
			}
			return irdc;
		}
	}
}
