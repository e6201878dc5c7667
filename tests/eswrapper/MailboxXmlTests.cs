using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using eswrapper;
using eswrapper.ExchangeWebServices;
using eswrapper.LZFU;
using eswrapper.xmlparser;
using Xunit;

namespace WelmeVio.Tests.EswrapperTests
{
	/// <summary>
	/// The mailbox manager exports an item the mailbox answers with to the eswrapper XML form and
	/// imports such XML into a mailbox; the mailbox is the Exchange stand-in, answered by the test.
	/// </summary>
	[Collection("Exchange stand-in")]
	public class MailboxXmlTests : IDisposable
	{
		private const string Rtf = "{\\rtf1\\ansi\\ansicpg1252\\pard quarterly figures}\r\n";

		private readonly List<object> requests = new List<object>();
		private readonly string logDir = Path.Combine(Path.GetTempPath(), "eswlog-" + Guid.NewGuid().ToString("N"));

		public MailboxXmlTests()
		{
			Directory.CreateDirectory(logDir);
			Logger.SetPath(logDir);
		}

		public void Dispose()
		{
			ExchangeServiceBinding.Server = null;
			Directory.Delete(logDir, true);
		}

		private static ArrayOfResponseMessagesType Messages(ResponseMessageType message)
		{
			return new ArrayOfResponseMessagesType { Items = new[] { message } };
		}

		private static ItemInfoResponseMessageType Created(string id)
		{
			return new ItemInfoResponseMessageType
			{
				ResponseClass = ResponseClassType.Success,
				Items = new ArrayOfRealItemsType { Items = new ItemType[] { new MessageType { ItemId = new ItemIdType { Id = id, ChangeKey = "ck-" + id } } } }
			};
		}

		private static MessageType StoredMessage()
		{
			return new MessageType
			{
				ItemId = new ItemIdType { Id = "item-1" },
				ItemClass = "IPM.Note",
				Subject = "Quarterly report",
				Body = new BodyType { BodyType1 = BodyTypeType.HTML, Value = "<p>figures attached</p>" },
				Categories = new[] { "Finance", "Q3" },
				Importance = ImportanceChoicesType.High,
				ImportanceSpecified = true,
				DateTimeCreated = new DateTime(2020, 3, 3, 10, 0, 0),
				DateTimeSent = new DateTime(2020, 3, 3, 10, 5, 0),
				DateTimeReceived = new DateTime(2020, 3, 3, 10, 6, 0),
				From = new SingleRecipientType { Item = new EmailAddressType { Name = "Alice", EmailAddress = "alice@example.test" } },
				ToRecipients = new[] { new EmailAddressType { Name = "Bob", EmailAddress = "bob@example.test" } },
				IsRead = true,
				IsReadSpecified = true,
				ExtendedProperty = new[]
				{
					new ExtendedPropertyType
					{
						ExtendedFieldURI = new PathToExtendedFieldType { PropertyTag = "0x1009", PropertyType = MapiPropertyTypeType.Binary },
						Item = Convert.ToBase64String(LZFu.encode(Encoding.ASCII.GetBytes(Rtf)))
					}
				},
				Attachments = new AttachmentType[] { new FileAttachmentType { AttachmentId = new AttachmentIdType { Id = "att-1" }, Name = "figures.csv", ContentId = "figures" } }
			};
		}

		private BaseResponseMessageType Mailbox(ExchangeServiceBinding binding, object request)
		{
			requests.Add(request);
			if (request is GetItemType)
			{
				return new GetItemResponseType { ResponseMessages = Messages(new ItemInfoResponseMessageType { ResponseClass = ResponseClassType.Success, Items = new ArrayOfRealItemsType { Items = new ItemType[] { StoredMessage() } } }) };
			}
			if (request is GetAttachmentType)
			{
				FileAttachmentType file = new FileAttachmentType { Name = "figures.csv", Content = Encoding.ASCII.GetBytes("q1;q2\n10;20\n") };
				return new GetAttachmentResponseType { ResponseMessages = Messages(new AttachmentInfoResponseMessageType { ResponseClass = ResponseClassType.Success, Attachments = new AttachmentType[] { file } }) };
			}
			if (request is CreateItemType)
			{
				return new CreateItemResponseType { ResponseMessages = Messages(Created("new-1")) };
			}
			if (request is CreateAttachmentType)
			{
				AttachmentType made = new FileAttachmentType { AttachmentId = new AttachmentIdType { Id = "att-new", RootItemChangeKey = "ck-2" } };
				return new CreateAttachmentResponseType { ResponseMessages = Messages(new AttachmentInfoResponseMessageType { ResponseClass = ResponseClassType.Success, Attachments = new[] { made } }) };
			}
			throw new InvalidOperationException("unexpected request " + request);
		}

		private static ExtendedPropertyType Property(ItemType item, int tag)
		{
			return item.ExtendedProperty.Single(p => p.ExtendedFieldURI.PropertyTag == tag.ToString());
		}

		[Fact]
		public void AnItemExportedFromOneMailboxImportsIntoAnother()
		{
			ExchangeServiceBinding.Server = Mailbox;
			ESMailboxManager mailbox = new ESMailboxManager("127.0.0.1", null, "backup", "secret", null);

			string xml = mailbox.CreateItemXml("item-1");

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			Assert.Equal("Note", doc.SelectSingleNode("/Item/ItemType").InnerText);
			Assert.Equal("Quarterly report", doc.SelectSingleNode("/Item/CommonProps/Subject").InnerText);
			Assert.Equal("High", doc.SelectSingleNode("/Item/CommonProps/Importance").InnerText);
			Assert.Equal(Rtf, Encoding.ASCII.GetString(Convert.FromBase64String(doc.SelectSingleNode("/Item/CommonProps/Body/RtfBody").InnerText)));
			Assert.Equal("q1;q2\n10;20\n", Encoding.ASCII.GetString(Convert.FromBase64String(doc.SelectSingleNode("/Item/CommonProps/Attachments/Attachment/File/Data").InnerText)));
			Assert.Equal("alice@example.test", doc.SelectSingleNode("/Item/Note/From/EmailAddress/Address").InnerText);
			Assert.Equal("att-1", ((GetAttachmentType)requests[1]).AttachmentIds[0].Id);

			requests.Clear();
			ItemType imported = mailbox.CreateNewItem(xml, "inbox-folder");

			CreateItemType create = (CreateItemType)requests[0];
			Assert.Equal("inbox-folder", ((FolderIdType)create.SavedItemFolderId.Item).Id);
			MessageType sent = Assert.IsType<MessageType>(create.Items.Items[0]);
			Assert.Same(imported, sent);
			Assert.Equal("IPM.Note", sent.ItemClass);
			Assert.Equal("Quarterly report", sent.Subject);
			Assert.Equal(BodyTypeType.HTML, sent.Body.BodyType1);
			Assert.Equal(new[] { "Finance", "Q3" }, sent.Categories);
			Assert.Equal(ImportanceChoicesType.High, sent.Importance);
			Assert.Equal("alice@example.test", sent.From.Item.EmailAddress);
			Assert.Equal("Bob", sent.ToRecipients.Single().Name);
			Assert.True(sent.IsRead);
			Assert.Equal("true", Property(sent, 0x0E1F).Item);
			Assert.Equal(Rtf, Encoding.ASCII.GetString(LZFu.decode(Convert.FromBase64String((string)Property(sent, 0x1009).Item))).TrimEnd('\0'));

			CreateAttachmentType attach = (CreateAttachmentType)requests[1];
			Assert.Equal("new-1", attach.ParentItemId.Id);
			FileAttachmentType file = Assert.IsType<FileAttachmentType>(attach.Attachments.Single());
			Assert.Equal("figures.csv", file.Name);
			Assert.Equal("q1;q2\n10;20\n", Encoding.ASCII.GetString(file.Content));
			Assert.Equal(2, requests.Count);
		}

		[Fact]
		public void ATaskRefusedByAMailFolderIsMadeInTasksAndMovedThere()
		{
			ExchangeServiceBinding.Server = (binding, request) =>
			{
				requests.Add(request);
				if (request is CreateItemType && requests.Count == 1)
				{
					return new CreateItemResponseType { ResponseMessages = Messages(new ItemInfoResponseMessageType { ResponseClass = ResponseClassType.Error, ResponseCode = ResponseCodeType.ErrorCannotCreateTaskInNonTaskFolder, MessageText = "not a task folder" }) };
				}
				if (request is CreateItemType)
				{
					return new CreateItemResponseType { ResponseMessages = Messages(Created("task-1")) };
				}
				return new MoveItemResponseType { ResponseMessages = Messages(Created("task-1-moved")) };
			};
			ESMailboxManager mailbox = new ESMailboxManager("127.0.0.1", null, "backup", "secret", null);
			string xml = "<Item><ItemType>Task</ItemType><CommonProps><Subject>Renew certificate</Subject></CommonProps>"
				+ "<Task><Recurrence><Pattern><RecurrenceType>Weekly</RecurrenceType><IsRegenerating>0</IsRegenerating><Interval>2</Interval><Days><Day>Monday</Day></Days></Pattern>"
				+ "<Range><EndType>Occurrences</EndType><StartDate>06.01.2020</StartDate><NumberOfOccurrences>4</NumberOfOccurrences></Range></Recurrence></Task></Item>";

			mailbox.CreateNewItem(xml, "mail-folder");

			Assert.Equal(3, requests.Count);
			TaskType task = Assert.IsType<TaskType>(((CreateItemType)requests[0]).Items.Items[0]);
			Assert.Equal("IPM.Task", task.ItemClass);
			WeeklyRecurrencePatternType weekly = Assert.IsType<WeeklyRecurrencePatternType>(task.Recurrence.Item);
			Assert.Equal(2, weekly.Interval);
			Assert.Equal(4, Assert.IsType<NumberedRecurrenceRangeType>(task.Recurrence.Item1).NumberOfOccurrences);
			Assert.Equal(DistinguishedFolderIdNameType.tasks, ((DistinguishedFolderIdType)((CreateItemType)requests[1]).SavedItemFolderId.Item).Id);
			MoveItemType move = (MoveItemType)requests[2];
			Assert.Equal("task-1", ((ItemIdType)move.ItemIds[0]).Id);
			Assert.Equal("mail-folder", ((FolderIdType)move.ToFolderId.Item).Id);
		}

		[Fact]
		public void ExtendedPropertiesAreTakenByTheirIdAndBadOnesDropped()
		{
			string xml = "<Item><ItemType>Note</ItemType><CommonProps><Subject>s</Subject></CommonProps><ExtendedProps>"
				+ "<ExtendedProp><Tag>0E1F000B</Tag><Type>Boolean</Type><Value>true</Value></ExtendedProp>"
				+ "<ExtendedProp><Tag>8501</Tag><Type>Integer</Type><Value>15</Value><GUID>00062008-0000-0000-C000-000000000046</GUID></ExtendedProp>"
				+ "<ExtendedProp><Tag>8502</Tag><Type>Integer</Type><Value>15</Value></ExtendedProp>"
				+ "<ExtendedProp><Tag>001A</Tag><Type>String</Type><Value>IPM.Note</Value></ExtendedProp>"
				+ "<ExtendedProp><Tag>0037</Tag><Type>String</Type><Value></Value></ExtendedProp>"
				+ "</ExtendedProps></Item>";

			ItemType item = new XmlItemParser(xml).GetItem();

			Assert.Equal(2, item.ExtendedProperty.Length);
			Assert.Equal("3615", item.ExtendedProperty[0].ExtendedFieldURI.PropertyTag);
			Assert.Equal(MapiPropertyTypeType.Boolean, item.ExtendedProperty[0].ExtendedFieldURI.PropertyType);
			Assert.Equal(0x8501, item.ExtendedProperty[1].ExtendedFieldURI.PropertyId);
			Assert.Equal("00062008-0000-0000-C000-000000000046", item.ExtendedProperty[1].ExtendedFieldURI.PropertySetId);
		}

		[Fact]
		public void XmlThatIsNotAnItemIsRefused()
		{
			Assert.Throws<EswBadXMLException>(() => new XmlItemParser("<Item><Subject>"));
			EswException unknown = Assert.Throws<EswException>(() => new XmlItemParser("<Item><ItemType>Fax</ItemType></Item>").GetItem());
			Assert.Equal("Can`t create xml parser for item", unknown.Message);
		}
	}
}
