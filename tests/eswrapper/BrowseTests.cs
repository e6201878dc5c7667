using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using eswrapper;
using eswrapper.ExchangeWebServices;
using eswrapper.LZFU;
using Xunit;

namespace WelmeVio.Tests.EswrapperTests
{
	/// <summary>
	/// The browser's view of a live mailbox through eswrapper: its folders, a folder's items and
	/// an item's preview; the mailbox is the Exchange stand-in's, made in the test.
	/// </summary>
	[Collection("Exchange stand-in")]
	public class BrowseTests : IDisposable
	{
		private const string Rtf = "{\\rtf1\\ansi\\ansicpg1252\\pard minutes}\r\n";
		private readonly string logDir = Path.Combine(Path.GetTempPath(), "eswlog-" + Guid.NewGuid().ToString("N"));
		private readonly StandInExchange exchange = new StandInExchange();

		public BrowseTests()
		{
			Directory.CreateDirectory(logDir);
			exchange.Folders.Add(StandInExchange.Folder("inbox", "Inbox", "IPF.Note"));
			exchange.Folders.Add(StandInExchange.Folder("sync", "Sync Issues", "IPF.Configuration"));
			exchange.Items["inbox"] = new List<ItemType>
			{
				Message("m1", "Minutes", new BodyType { BodyType1 = BodyTypeType.HTML, Value = "<p>see rtf</p>" },
					StandInExchange.Property(0x1009, Convert.ToBase64String(LZFu.encode(Encoding.ASCII.GetBytes(Rtf)))), StandInExchange.Property(0x0E1F, "True")),
				Message("m2", "Lunch", new BodyType { BodyType1 = BodyTypeType.HTML, Value = "<p>at noon</p>" },
					StandInExchange.Property(0x1009, Convert.ToBase64String(LZFu.encode(Encoding.ASCII.GetBytes(Rtf)))))
			};
			ExchangeServiceBinding.Server = exchange.Answer;
		}

		public void Dispose()
		{
			ExchangeServiceBinding.Server = null;
			Directory.Delete(logDir, true);
		}

		private static MessageType Message(string id, string subject, BodyType body, params ExtendedPropertyType[] props)
		{
			List<ExtendedPropertyType> all = new List<ExtendedPropertyType>(props)
			{
				StandInExchange.Property(0x001A, "IPM.Note"),
				StandInExchange.Property(0x0037, subject),
				StandInExchange.Property(0x0E04, "Bob"),
				StandInExchange.Property(0x3007, "2020-03-03T10:00:00Z")
			};
			return new MessageType { ItemId = new ItemIdType { Id = id }, ItemClass = "IPM.Note", Subject = subject, Body = body, ExtendedProperty = all.ToArray(), From = new SingleRecipientType { Item = new EmailAddressType { Name = "Alice" } } };
		}

		[Fact]
		public void AMailboxShowsItsFoldersItemsAndTheirPreviews()
		{
			ESWrapper wrapper = new ESWrapper();
			wrapper.InitLog(logDir);

			ConnectionNodes nodes = wrapper.ConnectToMailbox("127.0.0.1", "backup", "secret", null);
			List<NodeInfo> folders = wrapper.GetSubLayer(nodes.MailboxNode.Description.obj_id);
			List<ItemInfo> items = wrapper.GetItems(folders.Single().Description.obj_id);
			DataInfo rtf = wrapper.GetDataItem(items[0].Description.obj_id);
			DataInfo html = wrapper.GetDataItem(items[1].Description.obj_id);

			Assert.Equal("backup@example.test", nodes.MailboxNode.Name);
			Assert.Equal("Inbox", folders.Single().Name);
			Assert.Equal((int)IconID.MessageFolder, folders.Single().IconId);
			Assert.Equal(new[] { "Minutes", "Lunch" }, items.Select(i => i.Name));
			Assert.Equal(new[] { "Minutes", "Alice", "Bob" }, items[0].Data.Where(f => f.Type == TableItemType.Text).Select(f => f.Text));
			Assert.Equal(new[] { ViewMode.Rtf, ViewMode.Table }, rtf.Views.Select(v => v.Type).ToArray());
			Assert.Equal(Rtf, Encoding.ASCII.GetString(Convert.FromBase64String(rtf.Views[0].StringValue)).TrimEnd('\0'));
			Assert.Equal((int)(ViewMode.Rtf | ViewMode.Table), rtf.Description.TypeView);
			Assert.Equal(new[] { ViewMode.Html, ViewMode.Table }, html.Views.Select(v => v.Type).ToArray());
			Assert.Equal("<p>at noon</p>", html.Views[0].StringValue);
			Assert.Contains(html.Views[1].Table.Data, row => row.Contains("Lunch"));
		}

		[Fact]
		public void AFolderWhoseCountTheServerLeavesOutCountsAllItsItems()
		{
			exchange.Folders.Clear();
			exchange.Folders.Add(new FolderType { FolderId = new FolderIdType { Id = "archive" }, DisplayName = "Archive", FolderClass = "IPF.Note" });
			exchange.Items["archive"] = Enumerable.Range(0, 2500).Select(i => (ItemType)new MessageType { ItemId = new ItemIdType { Id = "a" + i } }).ToList();
			ESWrapper wrapper = new ESWrapper();
			wrapper.InitLog(logDir);

			ConnectionNodes nodes = wrapper.ConnectToMailbox("127.0.0.1", "backup", "secret", null);
			NodeInfo archive = wrapper.GetSubLayer(nodes.MailboxNode.Description.obj_id).Single();

			Assert.Equal(2500, wrapper.GetItemsCnt(archive.Description.obj_id));
		}
	}
}
