using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using eswrapper;
using eswrapper.ExchangeWebServices;
using LordaRio.ServiceClasses;
using LordaRio.UI;
using LordaRio.UI.Common;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using WelmeVio.Tests.EswrapperTests;
using Xunit;

namespace WelmeVio.Tests.LordaRioTests
{
	/// <summary>
	/// LordaRio's main window started as its program starts it (the controller, the window
	/// registered with it), with the program's resource settings; the Exchange server is the
	/// stand-in, answered by the test.
	/// </summary>
	[Collection("Exchange stand-in")]
	public class MainFormTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "lordario-" + Guid.NewGuid().ToString("N"));
		private readonly List<NotificationMessage> messages = new List<NotificationMessage>();
		private readonly UGController controller;
		private readonly DbMainForm form;

		private class MessageWatcher : IContainer
		{
			private readonly List<NotificationMessage> messages;

			public MessageWatcher(List<NotificationMessage> messages)
			{
				this.messages = messages;
			}

			public void Notification(UGCommand command, object obj, string toElement = "")
			{
				if (command == UGCommand.AddMessage)
				{
					messages.Add((NotificationMessage)obj);
				}
			}

			public object Request(UGCommand command, object obj, string toElement = "")
			{
				return null;
			}
		}

		public MainFormTests()
		{
			Directory.CreateDirectory(dir);
			ProductManager.ResourceFile = Path.Combine(dir, "Product.xml");
			File.Copy(FindProductXml(), ProductManager.ResourceFile);
			LordaRio.ServiceClasses.Logger.LogFolder = dir;
			UGSettings.SettingsFolder = dir;
			eswrapper.Logger.SetPath(dir);

			controller = new UGController(new ESWrapper());
			form = new DbMainForm(controller);
			controller.Register(form);
			controller.Register(new MessageWatcher(messages));
			form.Show();
			Application.DoEvents();
		}

		internal static string FindProductXml()
		{
			// The test assembly's own place (xunit may run a shadow copy of it), in the tree's tests/bin.
			string folder = Path.GetDirectoryName(new Uri(typeof(MainFormTests).Assembly.CodeBase).LocalPath);
			while (!File.Exists(Path.Combine(folder, "037_LordaRio", "Product.xml")))
			{
				folder = Path.GetDirectoryName(folder);
			}
			return Path.Combine(folder, "037_LordaRio", "Product.xml");
		}

		public void Dispose()
		{
			form.Dispose();
			ExchangeServiceBinding.Server = null;
			UGController.IsDestinationOpened = false;
			UGController.IsEdbOpened = false;
			Directory.Delete(dir, true);
		}

		private T Find<T>(string name) where T : Control
		{
			return (T)form.Controls.Find(name, true).Single();
		}

		private ToolStripMenuItem Menu(string name)
		{
			return Menu(form, name);
		}

		internal static ToolStripMenuItem Menu(Form window, string name)
		{
			MenuStrip menu = (MenuStrip)window.Controls.Find("mainMenu1", true).Single();
			return MenuItems(menu.Items).Single(i => i.Name == name);
		}

		private static IEnumerable<ToolStripMenuItem> MenuItems(ToolStripItemCollection items)
		{
			foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
			{
				yield return item;
				foreach (ToolStripMenuItem child in MenuItems(item.DropDownItems))
				{
					yield return child;
				}
			}
		}

		[Fact]
		public void TheProgramShowsItsMenusWorkspacesAndStatusBar()
		{
			Assert.Equal("LordaRio", form.Text);
			Assert.Equal(new[] { "&File", "&Options", "&Help" }, Find<MenuStrip>("mainMenu1").Items.Cast<ToolStripItem>().Select(i => i.Text));
			Assert.Equal("&Open database...", Menu("mOpenFile").Text);
			Assert.Equal("Attach to &Exchange Server...", Menu("mAttachToEs").Text);
			Assert.True(Find<UGWorkspace>("workspaceMain").Visible);
			Assert.True(Find<Control>("ugStatusBar1").Visible);
			// Nothing open yet: nothing to close or save.
			Assert.False(Menu("mCloseFile").Enabled);
			Assert.False(Menu("mSaveFile").Enabled);
			// No licence key: the program runs as the demo.
			Assert.True(Find<Control>("demoBanner").Visible);
		}

		[Fact]
		public void AttachingToExchangeShowsTheMailboxFoldersInTheDestination()
		{
			StandInExchange exchange = new StandInExchange();
			exchange.Folders.Add(StandInExchange.Folder("inbox", "Inbox", "IPF.Note"));
			exchange.Folders.Add(StandInExchange.Folder("calendar", "Calendar", "IPF.Appointment"));
			ExchangeServiceBinding.Server = exchange.Answer;

			Timer fill = new Timer { Interval = 100 };
			fill.Tick += delegate
			{
				ConnectForm dialog = Application.OpenForms.OfType<ConnectForm>().FirstOrDefault();
				if (dialog == null || !dialog.Visible)
				{
					return;
				}
				fill.Stop();
				dialog.HostText.Text = "127.0.0.1";
				dialog.UseCurUserCheckBox.Checked = false;
				dialog.UserNameText.Text = "backup";
				dialog.Controls.Find("PasswordText", true).Single().Text = "secret";
				((Button)dialog.Controls.Find("btConnect", true).Single()).PerformClick();
			};
			fill.Start();

			Menu("mAttachToEs").PerformClick();

			fill.Dispose();
			TreeView tree = Find<UGWorkspace>("workspaceDestination").TreeControl.NodeTree;
			List<string> nodes = new List<string>();
			foreach (TreeNode server in tree.Nodes)
			{
				nodes.Add(server.Text);
				foreach (TreeNode mailbox in server.Nodes)
				{
					nodes.Add(mailbox.Text);
					nodes.AddRange(mailbox.Nodes.Cast<TreeNode>().Select(n => n.Text));
				}
			}
			Assert.Equal(new[] { "127.0.0.1", "backup@example.test", "Inbox", "Calendar" }, nodes);
			Assert.True(UGController.IsDestinationOpened);
			Assert.True(controller.IsServerConnected(new ConnectInfo { Host = "127.0.0.1", Username = "backup" }));
			// The connection is kept for Recent connections, without the password (not asked to save it).
			ToolStripItem recent = Menu("mRecentEs").DropDownItems.Cast<ToolStripItem>().First();
			Assert.Equal("backup@example.test", recent.Text);
			Assert.False(recent.Enabled);
			Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(dir, "Settings.xml")));
		}

		[Fact]
		public void OpeningAnExchangeDatabaseShowsTheReadersError()
		{
			string edb = Path.Combine(dir, "Mailbox Database.edb");
			File.WriteAllBytes(edb, new byte[8192]);
			controller.AddRecentFile(edb);

			Menu("menuRecent").DropDownItems[0].PerformClick();

			NotificationMessage error = messages.Single();
			Assert.Equal(NotificationMessage.MessageTypes.Error, error.Type);
			Assert.Contains("Extensible Storage Engine", error.Message);
			Assert.False(Find<SplitContainer>("splitMessages").Panel2Collapsed);
			Assert.False(UGController.IsEdbOpened);
			Assert.False(Menu("mCloseFile").Enabled);
			Assert.Equal("LordaRio", form.Text);
			Assert.Equal(State.ST_NONE, controller.CurrentState);

			// The database that didn't open can be tried again with its logs replayed; the reader refuses again.
			Assert.True(Menu("mReloadFile").Enabled);
			Menu("mReopenDatabaseLogs").PerformClick();
			Assert.Equal(2, messages.Count);
		}

		[Fact]
		public void DisconnectingTheLastServerClosesTheDestination()
		{
			ConnectInfo info = new ConnectInfo { Host = "127.0.0.1", Username = "backup", MenuItemText = "backup@example.test" };
			controller.Notify(UGCommand.EnableDestinationTab, null);
			controller.Notify(UGCommand.OnConnected, info);
			Assert.True(Menu("DisconnectAll").Available);

			Menu("DisconnectAll").PerformClick();

			Assert.False(UGController.IsDestinationOpened);
			Assert.False(controller.IsServerConnected(info));
			Assert.False(Menu("DisconnectAll").Available);
			// Still in the recent list, and connectable again.
			Assert.True(Menu("mRecentEs").DropDownItems.Cast<ToolStripItem>().First().Enabled);
		}

		[Fact]
		public void TheOptionsAreKeptForTheNextStart()
		{
			Menu("mTimeGmt").PerformClick();
			Menu("PSTAnsi").PerformClick();
			Menu("mShowNotificationPanel").PerformClick();
			Assert.True(Menu("PSTAnsi").Checked);
			Assert.False(Menu("PSTUnicode").Checked);

			UGController next = new UGController(new ESWrapper());
			using (DbMainForm nextForm = new DbMainForm(next))
			{
				next.Register(nextForm);
				nextForm.Show();
				Assert.True(Menu(nextForm, "mTimeGmt").Checked);
				Assert.True(Menu(nextForm, "PSTAnsi").Checked);
				Assert.True(((SplitContainer)nextForm.Controls.Find("splitMessages", true).Single()).Panel2Collapsed);
			}
		}
	}
}
