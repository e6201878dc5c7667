using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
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
	/// registered with it), with the program's resource settings: its menus, the messages panel,
	/// the destination workspace over the Exchange stand-in (answered by the test), the tool bar.
	/// </summary>
	[Collection("Exchange stand-in")]
	public class MainFormTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "lordario-" + Guid.NewGuid().ToString("N"));
		private readonly List<KeyValuePair<UGCommand, object>> notified = new List<KeyValuePair<UGCommand, object>>();
		private readonly StandInExchange exchange = new StandInExchange();
		private readonly UGController controller;
		private readonly DbMainForm form;

		private List<NotificationMessage> Messages
		{
			get { return notified.Where(n => n.Key == UGCommand.AddMessage).Select(n => (NotificationMessage)n.Value).ToList(); }
		}

		private class Watcher : IContainer
		{
			private readonly List<KeyValuePair<UGCommand, object>> notified;

			public Watcher(List<KeyValuePair<UGCommand, object>> notified)
			{
				this.notified = notified;
			}

			public void Notification(UGCommand command, object obj, string toElement = "")
			{
				notified.Add(new KeyValuePair<UGCommand, object>(command, obj));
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

			exchange.Folders.Add(StandInExchange.Folder("inbox", "Inbox", "IPF.Note"));
			exchange.Items["inbox"] = new List<ItemType>
			{
				new MessageType
				{
					ItemId = new ItemIdType { Id = "m1" }, ItemClass = "IPM.Note", Subject = "Minutes", DisplayTo = "Bob",
					From = new SingleRecipientType { Item = new EmailAddressType { Name = "Alice" } },
					Body = new BodyType { BodyType1 = BodyTypeType.HTML, Value = "<p>see <b>you</b> at noon</p>" },
					ExtendedProperty = new[] { StandInExchange.Property(0x001A, "IPM.Note"), StandInExchange.Property(0x0037, "Minutes"), StandInExchange.Property(0x3007, "2020-03-03T10:00:00Z") }
				}
			};
			ExchangeServiceBinding.Server = exchange.Answer;

			controller = new UGController(new ESWrapper());
			form = new DbMainForm(controller);
			controller.Register(form);
			controller.Register(new Watcher(notified));
			form.Show();
			Application.DoEvents();
		}

		internal static string FindProductXml()
		{
			// The test assembly's own place (xunit may run a shadow copy of it), in the tree's tests/bin.
			string folder = Path.GetDirectoryName(new Uri(typeof(MainFormTests).Assembly.CodeBase).LocalPath);
			while (!File.Exists(Path.Combine(folder, "src", "LordaRio", "Product.xml")))
			{
				folder = Path.GetDirectoryName(folder);
			}
			return Path.Combine(folder, "src", "LordaRio", "Product.xml");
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

		private void Connect(string host = "127.0.0.1")
		{
			using (ConnectEsForm dialog = new ConnectEsForm(controller, null, null, host))
			{
				dialog.UseCurUserCheckBox.Checked = false;
				dialog.ConnectToEs(new ConnectInfo { Host = host, Username = "backup", Password = "secret" });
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
			exchange.Folders.Add(StandInExchange.Folder("calendar", "Calendar", "IPF.Appointment"));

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
		public void OpeningAnExchangeDatabaseShowsTheReadersErrorInRedAndItsLinkOpensTheFileAgain()
		{
			string edb = Path.Combine(dir, "Mailbox Database.edb");
			File.WriteAllBytes(edb, new byte[8192]);
			controller.AddRecentFile(edb);
			// Listed as Search for EDBs lists a file it finds: not ticked, as no database is open.
			Assert.False(((ToolStripMenuItem)Menu("menuRecent").DropDownItems[0]).Checked);

			Menu("menuRecent").DropDownItems[0].PerformClick();

			NotificationMessage error = Messages.Single();
			Assert.Equal(NotificationMessage.MessageTypes.Error, error.Type);
			Assert.Contains("Extensible Storage Engine", error.Message);
			Assert.False(Find<SplitContainer>("splitMessages").Panel2Collapsed);
			Assert.False(UGController.IsEdbOpened);
			Assert.False(Menu("mCloseFile").Enabled);
			Assert.Equal("LordaRio", form.Text);
			Assert.Equal(State.ST_NONE, controller.CurrentState);
			// Mono's WebBrowser has no document: the panel shows its messages as lines of text.
			RichTextBox view = Find<RichTextBox>("rtbBrowser");
			Assert.Contains("Open it again", view.Text);
			view.Select(view.Text.IndexOf("Extensible Storage Engine", StringComparison.Ordinal), 1);
			Assert.Equal(Color.Red.ToArgb(), view.SelectionColor.ToArgb());
			// The status bar shows how the operation ended.
			Assert.Contains("Extensible Storage Engine", Find<UGStatusBar>("ugStatusBar1").Controls.OfType<StatusStrip>().Single().Items["StatusText"].Text);

			Assert.Single(notified, n => n.Key == UGCommand.DspchNotifyGot);
			int link = view.Text.IndexOf("Open it again", StringComparison.Ordinal);
			view.Select(link, 0);
			Point at = view.GetPositionFromCharIndex(link + 2);
			typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(view, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X + 1, at.Y + 2, 0) });

			ReloadFileArgs reload = (ReloadFileArgs)notified.Single(n => n.Key == UGCommand.ReloadFile).Value;
			Assert.Equal(edb, reload.FileName);
			// The reader was asked again (and refused again).
			Assert.Equal(2, notified.Count(n => n.Key == UGCommand.DspchNotifyGot));

			// It can also be tried again with its logs replayed; the reader refuses again.
			Assert.True(Menu("mReloadFile").Enabled);
			Menu("mReopenDatabaseLogs").PerformClick();
			Assert.Equal(3, Messages.Count);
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

		[Fact]
		public void ADestinationFolderListsItsItemsAndAnItemShowsItsPreview()
		{
			Connect();
			UGWorkspace destination = Find<UGWorkspace>("workspaceDestination");
			TreeNode inbox = destination.TreeControl.NodeTree.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Inbox");

			destination.TreeControl.NodeTree.SelectedNode = inbox;

			ListView list = destination.ListControl.ItemList;
			Assert.Equal(new[] { "Subject", "From", "To", "Created" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
			Assert.Equal(new[] { "Minutes", "Alice" }, list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Take(2).Select(s => s.Text));
			Assert.Equal(1, destination.ViewedItemsCount);
			Assert.Equal(3, destination.TotalItemsCount);

			list.Items[0].Selected = true;
			Application.DoEvents();

			TabControl preview = (TabControl)destination.PreviewTab;
			Assert.Equal(new[] { "HTML", "Properties" }, preview.TabPages.Cast<TabPage>().Select(p => p.Text).Take(2));
			Assert.Equal("see you at noon", preview.TabPages[0].Controls[0].Text);
		}

		[Fact]
		public void ConnectingToAnAttachedMailboxAgainSelectsItInsteadOfAddingIt()
		{
			Connect();
			UGWorkspace destination = Find<UGWorkspace>("workspaceDestination");
			destination.TreeControl.NodeTree.SelectedNode = destination.TreeControl.NodeTree.Nodes[0].Nodes[0].Nodes[0];

			Connect();

			TreeView tree = destination.TreeControl.NodeTree;
			TreeNode server = Assert.Single(tree.Nodes.Cast<TreeNode>());
			Assert.Same(Assert.Single(server.Nodes.Cast<TreeNode>()), tree.SelectedNode);
			Assert.Single(notified, n => n.Key == UGCommand.OnConnected);
		}

		[Fact]
		public void DisconnectingOneServerLeavesTheOthersMailboxInTheDestination()
		{
			// The server at localhost holds another mailbox (another root folder, another address).
			string otherRoot = Convert.ToBase64String(new byte[4].Concat(System.Text.Encoding.ASCII.GetBytes("0f6a2c1e-9999-2222-3333-444455556666")).ToArray());
			ExchangeServiceBinding.Server = (binding, request) =>
			{
				BaseResponseMessageType answer = exchange.Answer(binding, request);
				if (binding.Url.Contains("localhost"))
				{
					foreach (ResponseMessageType message in answer.ResponseMessages.Items)
					{
						FolderInfoResponseMessageType folders = message as FolderInfoResponseMessageType;
						ResolveNamesResponseMessageType names = message as ResolveNamesResponseMessageType;
						if (folders != null && folders.Folders != null)
						{
							folders.Folders = new BaseFolderType[] { StandInExchange.Folder(otherRoot, "Top of Information Store", "IPF.Note") };
						}
						if (names != null)
						{
							names.ResolutionSet.Resolution[0].Mailbox.EmailAddress = "other@example.test";
						}
					}
				}
				return answer;
			};
			Connect();
			Connect("localhost");
			TreeView tree = Find<UGWorkspace>("workspaceDestination").TreeControl.NodeTree;
			Assert.Equal(new[] { "127.0.0.1", "localhost" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));

			Menu("mNewConnection").DropDownItems.Cast<ToolStripItem>().First(i => i.Tag is ConnectInfo && ((ConnectInfo)i.Tag).Host == "127.0.0.1").PerformClick();

			TreeNode server = Assert.Single(tree.Nodes.Cast<TreeNode>());
			Assert.Equal("localhost", server.Text);
			Assert.Equal("other@example.test", Assert.Single(server.Nodes.Cast<TreeNode>()).Text);
			Assert.True(UGController.IsDestinationOpened);
		}

		[Fact]
		public void TheToolBarButtonsFollowAndClickTheirMenuItemsAndDisconnectingTheLastServerClosesTheDestination()
		{
			ToolStripItem save = Find<ToolStrip>("MainButtons").Items["bmSaveFile"];
			ToolStripItem disconnect = Find<ToolStrip>("DestinationButtons").Items["bDisconnectAll"];
			Assert.False(save.Enabled);
			Assert.False(disconnect.Available);

			Connect();
			Assert.True(disconnect.Available);
			Assert.True(Menu("DisconnectAll").Available);

			disconnect.PerformClick();

			Assert.False(UGController.IsDestinationOpened);
			Assert.False(controller.IsServerConnected(new ConnectInfo { Host = "127.0.0.1", Username = "backup" }));
			Assert.False(disconnect.Available);
			Assert.False(Menu("DisconnectAll").Available);
			Assert.Empty(Find<UGWorkspace>("workspaceDestination").TreeControl.NodeTree.Nodes);
			// Still in the recent list, and connectable again.
			Assert.True(Menu("mRecentEs").DropDownItems.Cast<ToolStripItem>().First().Enabled);
		}
	}
}
