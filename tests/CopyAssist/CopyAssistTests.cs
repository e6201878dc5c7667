using System;
using System.IO;
using System.Linq;
using System.Reflection;
using WelmeVio.Activities;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using Xunit;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.CopyAssistTests
{
	/// <summary>
	/// CopyAssist in an AppDomain of its own, driven through its own controllers as its window
	/// drives them.
	/// </summary>
	public class CopyAssistRunner : MarshalByRefObject
	{
		private dynamic controller;

		public bool Start(string programPath, string[] args)
		{
			Assembly program = Assembly.LoadFrom(programPath);
			controller = Activator.CreateInstance(program.GetType("CopyAssist.CopyAssistMainFormController"), new object[] { args });
			return controller.PrineRexMode;
		}

		/// <summary>
		/// Copies the folder as the Copy button does; answers the files the progress screen
		/// counted, the errors, the destination check's status and the copy's. With cancel, Cancel
		/// is pressed as the first file is shown.
		/// </summary>
		public string Copy(string programPath, string source, string destination, bool cancel = false)
		{
			FileSelections selections = controller.DirectoryPickerController.Selections.FileSelections;
			selections.AddSelection(new FileSelection(new PathInfo(source), true, true));
			controller.DestinationPath = Path.FromString(destination);

			dynamic progress = Activator.CreateInstance(Assembly.LoadFrom(programPath).GetType("CopyAssist.CopyAssistProgress.CopyAssistProgressFormController"));
			controller.SetupProgressController(progress);
			object screen = progress.Progress;
			var labelFile = (System.Windows.Forms.Label)Field(screen, "labelFile");
			if (cancel)
				labelFile.TextChanged += delegate { if (File.Exists(labelFile.Text)) screen.GetType().GetField("cancelled", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(screen, true); };
			progress.DoActivities();
			ActivityCollection activities = progress.Activities;
			return String.Format("{0} copied, {1} errors, destination check {2}, copy {3}", progress.Progress.FilesCopied, progress.ErrorCount, activities["-1"].Status, activities.Status);
		}

		private static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		/// <summary>
		/// Copies the folder as a user of the window does: the folders typed, Copy pressed; once the
		/// progress screen shows the copy's end, it is closed. Answers the counts it showed.
		/// </summary>
		public string CopyInWindow(string programPath, string source, string destination)
		{
			using (var window = new System.Windows.Forms.Form())
			using (var driver = new System.Windows.Forms.Timer { Interval = 200 })
			{
				var body = (System.Windows.Forms.Control)Activator.CreateInstance(Assembly.LoadFrom(programPath).GetType("CopyAssist.Controls.CopyAssistMainForm"));
				body.GetType().GetMethod("Initialize").Invoke(body, new object[] { controller });
				window.Controls.Add(body);
				window.Show();
				((System.Windows.Forms.TextBox)Field(body, "textSource")).Text = source;
				((System.Windows.Forms.TextBox)Field(body, "textDestination")).Text = destination;
				string counts = null;
				driver.Tick += delegate
				{
					foreach (System.Windows.Forms.Form progress in System.Windows.Forms.Application.OpenForms)
					{
						if (progress.GetType().Name == "CopyAssistProgress" && ((System.Windows.Forms.Button)Field(progress, "buttonCancel")).Text == "Close")
						{
							counts = ((System.Windows.Forms.Label)Field(progress, "labelCounts")).Text;
							progress.Close();
							break;
						}
					}
				};
				driver.Start();
				((System.Windows.Forms.Button)Field(body, "buttonCopy")).PerformClick();
				return counts;
			}
		}
	}

	public class CopyAssistTests : IDisposable
	{
		private readonly string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "welmevio-copyassist-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(root))
				Directory.Delete(root, true);
		}

		private string Write(string relative, string text)
		{
			string file = System.IO.Path.Combine(root, relative);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
			return file;
		}

		private static string ProgramPath()
		{
			return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(CopyAssistTests).Assembly.Location), "..", "..", "..", "..", "src", "CopyAssist", "bin", "Debug", "net48", "CopyAssist.exe"));
		}

		/// <summary>
		/// Started from PrineRex (-ba), CopyAssist copies the chosen folder into the destination,
		/// which its destination check creates, and its progress screen counts the files; a second
		/// copy that only adds new files leaves a changed destination file as it is.
		/// </summary>
		[Fact]
		public void CopiesTheChosenFolderWithItsProgressScreen()
		{
			Write("source/docs/a.txt", "first");
			Write("source/docs/sub/b.txt", "second");
			string source = System.IO.Path.Combine(root, "source", "docs");
			string destination = System.IO.Path.Combine(root, "copy");

			AppDomain domain = AppDomain.CreateDomain("CopyAssist", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				CopyAssistRunner copyAssist = (CopyAssistRunner)domain.CreateInstanceAndUnwrap(typeof(CopyAssistRunner).Assembly.FullName, typeof(CopyAssistRunner).FullName);
				Assert.True(copyAssist.Start(ProgramPath(), new[] { "CopyAssist", "-ba" }));
				Assert.Equal("2 copied, 0 errors, destination check Success, copy Success", copyAssist.Copy(ProgramPath(), source, destination));

				string[] copied = Directory.GetFiles(destination, "*.txt", SearchOption.AllDirectories);
				Assert.Equal(2, copied.Length);
				string copiedA = Array.Find(copied, f => f.EndsWith("a.txt"));
				Assert.Equal("first", File.ReadAllText(copiedA));

				File.WriteAllText(copiedA, "changed at the destination");
				Write("source/docs/c.txt", "third");
				Assert.Equal("1 copied, 0 errors, destination check Success, copy Success", copyAssist.Copy(ProgramPath(), source, destination));

				Assert.Equal("changed at the destination", File.ReadAllText(copiedA));
				Assert.Equal(3, Directory.GetFiles(destination, "*.txt", SearchOption.AllDirectories).Length);

				// A copy cancelled ends as cancelled, not as a success.
				Assert.Equal("0 copied, 0 errors, destination check Success, copy Cancelled", copyAssist.Copy(ProgramPath(), source, System.IO.Path.Combine(root, "cancelled"), true));

				// Through the window, another folder typed: only that folder is copied, not the one
				// copied before.
				Write("source/other/d.txt", "fourth");
				string elsewhere = System.IO.Path.Combine(root, "elsewhere");
				Assert.StartsWith("1 files copied, 0 not copied", copyAssist.CopyInWindow(ProgramPath(), System.IO.Path.Combine(root, "source", "other"), elsewhere));
				Assert.Equal(new[] { "d.txt" }, Directory.GetFiles(elsewhere, "*", SearchOption.AllDirectories).Select(System.IO.Path.GetFileName));
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}
	}
}
