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
	/// The main window's panels as the program joins them (the controller, the window registered
	/// with it, the program's resource settings): the messages panel, the destination workspace
	/// over the Exchange stand-in, the tool bar.
	/// </summary>
	[Collection("Exchange stand-in")]
	public class MainWindowControlsTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "lordario-" + Guid.NewGuid().ToString("N"));
		private readonly List<KeyValuePair<UGCommand, object>> notified = new List<KeyValuePair<UGCommand, object>>();
		private readonly StandInExchange exchange = new StandInExchange();
		private readonly UGController controller;
		private readonly DbMainForm form;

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

		public MainWindowControlsTests()
		{
			Directory.CreateDirectory(dir);
			ProductManager.ResourceFile = Path.Combine(dir, "Product.xml");
			File.Copy(MainFormTests.FindProductXml(), ProductManager.ResourceFile);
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
			return MainFormTests.Menu(form, name);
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
		public void AFailedOpenShowsItsErrorInRedInTheMessagesAndStatusBarAndItsReloadLinkOpensTheFileAgain()
		{
			string edb = Path.Combine(dir, "Mailbox Database.edb");
			File.WriteAllBytes(edb, new byte[8192]);
			controller.AddRecentFile(edb);

			Menu("menuRecent").DropDownItems[0].PerformClick();

			// Mono's WebBrowser has no document: the panel shows its messages as lines of text.
			RichTextBox view = Find<RichTextBox>("rtbBrowser");
			Assert.Contains("Extensible Storage Engine", view.Text);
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
		public void TheToolBarButtonsFollowAndClickTheirMenuItemsAndDisconnectingEmptiesTheDestination()
		{
			ToolStripItem save = Find<ToolStrip>("MainButtons").Items["bmSaveFile"];
			ToolStripItem disconnect = Find<ToolStrip>("DestinationButtons").Items["bDisconnectAll"];
			Assert.False(save.Enabled);
			Assert.False(disconnect.Available);

			Connect();
			Assert.True(disconnect.Available);

			disconnect.PerformClick();

			Assert.False(UGController.IsDestinationOpened);
			Assert.False(disconnect.Available);
			Assert.Empty(Find<UGWorkspace>("workspaceDestination").TreeControl.NodeTree.Nodes);
		}
	}
}
