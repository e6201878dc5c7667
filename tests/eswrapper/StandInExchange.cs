using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using eswrapper.ExchangeWebServices;

namespace WelmeVio.Tests.EswrapperTests
{
	/// <summary>
	/// A mailbox the Exchange stand-in answers from: its message root, its folders and the items
	/// of each folder, as an Exchange 2016 server would give them.
	/// </summary>
	public class StandInExchange
	{
		// A message folder root id whose bytes from the fifth on hold the mailbox key.
		public static readonly string RootId = Convert.ToBase64String(new byte[4].Concat(Encoding.ASCII.GetBytes("0f6a2c1e-1111-2222-3333-444455556666")).ToArray());

		public readonly List<object> Requests = new List<object>();
		public readonly List<BaseFolderType> Folders = new List<BaseFolderType>();
		public readonly Dictionary<string, List<ItemType>> Items = new Dictionary<string, List<ItemType>>();

		private static T Answer<T>(params ResponseMessageType[] messages) where T : BaseResponseMessageType, new()
		{
			return new T { ResponseMessages = new ArrayOfResponseMessagesType { Items = messages } };
		}

		public static FolderType Folder(string id, string name, string folderClass)
		{
			return new FolderType { FolderId = new FolderIdType { Id = id }, DisplayName = name, FolderClass = folderClass, TotalCount = 3, TotalCountSpecified = true };
		}

		public static ExtendedPropertyType Property(int tag, string value)
		{
			return new ExtendedPropertyType { ExtendedFieldURI = new PathToExtendedFieldType { PropertyTag = "0x" + tag.ToString("X4") }, Item = value };
		}

		public BaseResponseMessageType Answer(ExchangeServiceBinding binding, object request)
		{
			Requests.Add(request);
			binding.ServerVersionInfoValue = new ServerVersionInfo { MajorVersion = 15, MinorVersion = 1, MajorBuildNumber = 1261, Version = "V2017_07_11" };
			GetFolderType getFolder = request as GetFolderType;
			if (getFolder != null)
			{
				if (((DistinguishedFolderIdType)getFolder.FolderIds[0]).Id != DistinguishedFolderIdNameType.msgfolderroot)
				{
					return Answer<GetFolderResponseType>(new FolderInfoResponseMessageType { ResponseClass = ResponseClassType.Error, MessageText = "no public folders" });
				}
				return Answer<GetFolderResponseType>(new FolderInfoResponseMessageType { ResponseClass = ResponseClassType.Success, Folders = new BaseFolderType[] { Folder(RootId, "Top of Information Store", "IPF.Note") } });
			}
			if (request is ResolveNamesType)
			{
				ResolutionType resolution = new ResolutionType { Mailbox = new EmailAddressType { Name = "backup", EmailAddress = "backup@example.test" } };
				return Answer<ResolveNamesResponseType>(new ResolveNamesResponseMessageType { ResponseClass = ResponseClassType.Success, ResolutionSet = new ArrayOfResolutionType { Resolution = new[] { resolution } } });
			}
			FindFolderType find = request as FindFolderType;
			if (find != null)
			{
				// Only the message root has subfolders.
				return Answer<FindFolderResponseType>(find.ParentFolderIds.Select(p => (ResponseMessageType)new FindFolderResponseMessageType
				{
					ResponseClass = ResponseClassType.Success,
					RootFolder = new FindFolderParentType { Folders = ((FolderIdType)p).Id == RootId ? Folders.ToArray() : new BaseFolderType[0] }
				}).ToArray());
			}
			FindItemType findItem = request as FindItemType;
			if (findItem != null)
			{
				List<ItemType> items = Items[((FolderIdType)findItem.ParentFolderIds[0]).Id];
				IndexedPageViewType page = (IndexedPageViewType)findItem.Item;
				ItemType[] found = items.Skip(page.Offset).Take(page.MaxEntriesReturned).ToArray();
				return Answer<FindItemResponseType>(new FindItemResponseMessageType { ResponseClass = ResponseClassType.Success, RootFolder = new FindItemParentType { Item = new ArrayOfRealItemsType { Items = found.Length > 0 ? found : null } } });
			}
			GetItemType getItem = request as GetItemType;
			if (getItem != null)
			{
				string id = ((ItemIdType)getItem.ItemIds[0]).Id;
				ItemType item = Items.Values.SelectMany(i => i).Single(i => i.ItemId.Id == id);
				return Answer<GetItemResponseType>(new ItemInfoResponseMessageType { ResponseClass = ResponseClassType.Success, Items = new ArrayOfRealItemsType { Items = new[] { item } } });
			}
			throw new InvalidOperationException("unexpected request " + request);
		}
	}
}
