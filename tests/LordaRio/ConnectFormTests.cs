using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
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
	/// LordaRio's connect form attaches the browser's destination to an Exchange mailbox through
	/// eswrapper; the Exchange server is the stand-in, answered by the test.
	/// </summary>
	[Collection("Exchange stand-in")]
	public class ConnectFormTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "lordario-" + Guid.NewGuid().ToString("N"));
		private readonly List<string> notified = new List<string>();
		private readonly StandInExchange exchange = new StandInExchange();

		private class Destination : IContainer
		{
			private readonly ConnectFormTests test;

			public Destination(ConnectFormTests test)
			{
				this.test = test;
			}

			public void Notification(UGCommand command, object obj, string toElement = "")
			{
				test.notified.Add(command + (obj is ConnectInfo ? ":" + ((ConnectInfo)obj).MenuItemText : ""));
			}

			public object Request(UGCommand command, object obj, string toElement = "")
			{
				return command == UGCommand.GetTreeRootIdList && toElement == ControlOwned.Destination.ToString() ? new List<ulong>() : null;
			}
		}

		public ConnectFormTests()
		{
			Directory.CreateDirectory(dir);
			ProductManager.ResourceFile = Path.Combine(dir, "Product.xml");
			// The program's resource settings: they are read once a run, so every LordaRio test reads the same.
			File.Copy(MainFormTests.FindProductXml(), ProductManager.ResourceFile);
			LordaRio.ServiceClasses.Logger.LogFolder = dir;
			eswrapper.Logger.SetPath(dir);
		}

		public void Dispose()
		{
			ExchangeServiceBinding.Server = null;
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ConnectingAttachesTheMailboxAndItsFoldersToTheDestination()
		{
			exchange.Folders.Add(StandInExchange.Folder("inbox", "Inbox", "IPF.Note"));
			exchange.Folders.Add(StandInExchange.Folder("sync", "Sync Issues", "IPF.Configuration"));
			exchange.Folders.Add(StandInExchange.Folder("calendar", "Calendar", "IPF.Appointment"));
			ExchangeServiceBinding.Server = exchange.Answer;
			UGController controller = new UGController(new ESWrapper());
			controller.Register(new Destination(this));
			List<string> nodes = new List<string>();
			controller.ServerNodeGot = (node, to) => nodes.Add(to + " server " + node.Name);
			controller.MailboxNodeGot = (node, to) => nodes.Add(to + " mailbox " + node.Name);
			controller.NodesGot = (list, to) => nodes.AddRange(list.Select(n => to + " folder " + n.Name));

			using (ConnectForm form = new ConnectForm(controller, null, null, "127.0.0.1"))
			{
				form.UseCurUserCheckBox.Checked = false;
				// Loading pads the separator label with spaces up to the form's width; it ends here, where spaces have no width.
				form.Show();
				ConnectInfo ci = new ConnectInfo { Host = "127.0.0.1", Username = "backup", Password = "secret" };

				form.ConnectToEs(ci);

				Assert.Equal(new[] { "EnableDestinationTab", "OnConnected:backup@example.test" }, notified);
				Assert.Equal(new[] { "Destination server 127.0.0.1", "Destination mailbox backup@example.test", "Destination folder Inbox", "Destination folder Calendar" }, nodes);
				Assert.Same(form, ci.ConnectForm);
			}
			Assert.IsType<GetFolderType>(exchange.Requests[0]);
			Assert.IsType<ResolveNamesType>(exchange.Requests[1]);
		}

		[Fact]
		public void AFailedConnectionShowsTheDiagnosisAndLetsTheUserRetry()
		{
			UGController controller = new UGController(new ESWrapper());
			controller.Register(new Destination(this));

			using (ConnectForm form = new ConnectForm(controller, null, null, "127.0.0.1"))
			{
				form.UseCurUserCheckBox.Checked = false;

				form.ConnectToEs(new ConnectInfo { Host = "127.0.0.1", Username = "backup", Password = "secret" });

				Assert.Empty(notified);
				Assert.Equal("The server does not answer on port 443.", form.Controls.Find("Error", true).Single().Text);
				Assert.True(form.HostText.Enabled);
			}
		}
	}
}
