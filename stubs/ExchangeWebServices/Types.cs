// Stand-in for the Exchange Web Services proxy types (the SOAP proxy generated from the EWS WSDL,
// namespace eswrapper.ExchangeWebServices) that src/eswrapper talks to Exchange through. Exchange can't be
// had: these are plain data types with the members the eswrapper code reads and sets.
using System;
using System.Net;

namespace eswrapper.ExchangeWebServices
{
	public class ExchangeServiceBinding
	{
		/// <summary>
		/// The Exchange server the binding talks to: it takes the binding (its Url, credentials,
		/// impersonation and requested version; it sets ServerVersionInfoValue) and a request, and
		/// answers it. No Exchange server can be had here, so it is null unless a host sets one, and
		/// then a request fails the way the proxy fails when nothing answers at Url.
		/// </summary>
		public static Func<ExchangeServiceBinding, object, BaseResponseMessageType> Server;

		public string Url;
		public ICredentials Credentials;
		public bool UseDefaultCredentials;
		public ExchangeImpersonationType ExchangeImpersonation;
		public RequestServerVersion RequestServerVersionValue;
		public ServerVersionInfo ServerVersionInfoValue;

		private BaseResponseMessageType Send(object request)
		{
			Func<ExchangeServiceBinding, object, BaseResponseMessageType> server = Server;
			if (server == null)
			{
				throw new WebException("Unable to connect to the remote server " + Url, WebExceptionStatus.ConnectFailure);
			}
			return server(this, request);
		}

		public CopyFolderResponseType CopyFolder(CopyFolderType request)
		{
			return (CopyFolderResponseType)Send(request);
		}

		public CopyItemResponseType CopyItem(CopyItemType request)
		{
			return (CopyItemResponseType)Send(request);
		}

		public CreateAttachmentResponseType CreateAttachment(CreateAttachmentType request)
		{
			return (CreateAttachmentResponseType)Send(request);
		}

		public CreateFolderResponseType CreateFolder(CreateFolderType request)
		{
			return (CreateFolderResponseType)Send(request);
		}

		public CreateItemResponseType CreateItem(CreateItemType request)
		{
			return (CreateItemResponseType)Send(request);
		}

		public DeleteFolderResponseType DeleteFolder(DeleteFolderType request)
		{
			return (DeleteFolderResponseType)Send(request);
		}

		public DeleteItemResponseType DeleteItem(DeleteItemType request)
		{
			return (DeleteItemResponseType)Send(request);
		}

		public FindFolderResponseType FindFolder(FindFolderType request)
		{
			return (FindFolderResponseType)Send(request);
		}

		public FindItemResponseType FindItem(FindItemType request)
		{
			return (FindItemResponseType)Send(request);
		}

		public GetAttachmentResponseType GetAttachment(GetAttachmentType request)
		{
			return (GetAttachmentResponseType)Send(request);
		}

		public GetFolderResponseType GetFolder(GetFolderType request)
		{
			return (GetFolderResponseType)Send(request);
		}

		public GetItemResponseType GetItem(GetItemType request)
		{
			return (GetItemResponseType)Send(request);
		}

		public GetServerTimeZonesResponseType GetServerTimeZones(GetServerTimeZonesType request)
		{
			return (GetServerTimeZonesResponseType)Send(request);
		}

		public MoveItemResponseType MoveItem(MoveItemType request)
		{
			return (MoveItemResponseType)Send(request);
		}

		public ResolveNamesResponseType ResolveNames(ResolveNamesType request)
		{
			return (ResolveNamesResponseType)Send(request);
		}

		public UpdateFolderResponseType UpdateFolder(UpdateFolderType request)
		{
			return (UpdateFolderResponseType)Send(request);
		}
	}

	public class RequestServerVersion
	{
		public ExchangeVersionType Version;
	}

	public class ServerVersionInfo
	{
		public string Version;
		public int MajorVersion;
		public int MinorVersion;
		public int MajorBuildNumber;
		public int MinorBuildNumber;
	}

	public class ExchangeImpersonationType
	{
		public ConnectingSIDType ConnectingSID;
	}

	public class ConnectingSIDType
	{
		public string Item;
		public ItemChoiceType ItemElementName;
	}

	public class ItemType
	{
		public string DisplayCc;
		public bool HasAttachments;
		public ItemIdType ItemId;
		public string ItemClass;
		public string Subject;
		public BodyType Body;
		public AttachmentType[] Attachments;
		public string[] Categories;
		public string Culture;
		public DateTime DateTimeCreated;
		public DateTime DateTimeReceived;
		public bool DateTimeReceivedSpecified;
		public DateTime DateTimeSent;
		public string DisplayTo;
		public ExtendedPropertyType[] ExtendedProperty;
		public ImportanceChoicesType Importance;
		public bool ImportanceSpecified;
		public bool IsDraft;
		public bool IsDraftSpecified;
		public DateTime ReminderDueBy;
		public bool ReminderDueBySpecified;
		public bool ReminderIsSet;
		public bool ReminderIsSetSpecified;
		public string ReminderMinutesBeforeStart;
		public SensitivityChoicesType Sensitivity;
		public bool SensitivitySpecified;
	}

	public class MessageType : ItemType
	{
		public string ConversationTopic;
		public SingleRecipientType Sender;
		public SingleRecipientType From;
		public EmailAddressType[] ToRecipients;
		public EmailAddressType[] CcRecipients;
		public EmailAddressType[] BccRecipients;
		public EmailAddressType[] ReplyTo;
		public bool IsRead;
		public bool IsReadSpecified;
	}

	public class CalendarItemType : ItemType
	{
		public DateTime Start;
		public DateTime End;
		public string Duration;
		public bool IsAllDayEvent;
		public bool IsRecurring;
		public LegacyFreeBusyType LegacyFreeBusyStatus;
		public string Location;
		public string TimeZone;
		public int ConferenceType;
		public AttendeeType[] RequiredAttendees;
		public AttendeeType[] OptionalAttendees;
		public AttendeeType[] Resources;
		public RecurrenceType Recurrence;
		public TimeZoneDefinitionType StartTimeZone;
		public TimeZoneDefinitionType EndTimeZone;
	}

	public class ContactItemType : ItemType
	{
		public string DisplayName;
		public string GivenName;
		public string MiddleName;
		public string Surname;
		public string Nickname;
		public string Initials;
		public string Generation;
		public string CompanyName;
		public string Department;
		public string JobTitle;
		public string Manager;
		public string OfficeLocation;
		public string Mileage;
		public EmailAddressDictionaryEntryType[] EmailAddresses;
		public DateTime Birthday;
		public bool BirthdaySpecified;
		public DateTime WeddingAnniversary;
		public bool WeddingAnniversarySpecified;
	}

	public class TaskType : ItemType
	{
		public string Owner;
		public TaskStatusType Status;
		public double PercentComplete;
		public bool IsComplete;
		public bool IsRecurring;
		public bool IsTeamTask;
		public int TotalWork;
		public string Mileage;
		public string[] Companies;
		public string[] Contacts;
		public DateTime StartDate;
		public bool StartDateSpecified;
		public DateTime DueDate;
		public bool DueDateSpecified;
		public DateTime CompleteDate;
		public DateTime AssignedTime;
		public bool AssignedTimeSpecified;
		public TaskRecurrenceType Recurrence;
	}

	public class PostItemType : ItemType
	{
		public SingleRecipientType Sender;
		public SingleRecipientType From;
		public bool IsRead;
		public bool IsReadSpecified;
	}

	public class AttachmentType
	{
		public AttachmentIdType AttachmentId;
		public string Name;
		public string ContentId;
		public bool IsInline;
		public bool IsInlineSpecified;
	}

	public class FileAttachmentType : AttachmentType
	{
		public byte[] Content;
		public bool IsContactPhoto;
		public bool IsContactPhotoSpecified;
	}

	public class ItemAttachmentType : AttachmentType
	{
		public ItemType Item;
	}

	public class ExtendedPropertyType
	{
		public PathToExtendedFieldType ExtendedFieldURI;
		public object Item;
	}

	public abstract class BasePathToElementType
	{
	}

	public class PathToExtendedFieldType : BasePathToElementType
	{
		public string PropertyTag;
		public MapiPropertyTypeType PropertyType;
		public string PropertySetId;
		public string PropertyName;
		public int PropertyId;
		public bool PropertyIdSpecified;
	}

	public class PathToUnindexedFieldType : BasePathToElementType
	{
		public UnindexedFieldURIType FieldURI;
	}

	public class NonEmptyArrayOfPropertyValuesType
	{
		public string[] Items;
	}

	public class EmailAddressType
	{
		public string Name;
		public string EmailAddress;
	}

	public class SingleRecipientType
	{
		public EmailAddressType Item;
	}

	public class AttendeeType
	{
		public EmailAddressType Mailbox;
	}

	public class EmailAddressDictionaryEntryType
	{
		public string Value;
	}

	public class BodyType
	{
		public BodyTypeType BodyType1;
		public string Value;
	}

	public abstract class BaseItemIdType
	{
	}

	public class ItemIdType : BaseItemIdType
	{
		public string Id;
		public string ChangeKey;
	}

	public class RequestAttachmentIdType : BaseItemIdType
	{
		public string Id;
	}

	public class AttachmentIdType : RequestAttachmentIdType
	{
		public string RootItemId;
		public string RootItemChangeKey;
	}

	public abstract class BaseFolderIdType
	{
	}

	public class FolderIdType : BaseFolderIdType
	{
		public string Id;
		public string ChangeKey;
	}

	public class DistinguishedFolderIdType : BaseFolderIdType
	{
		public DistinguishedFolderIdNameType Id;
	}

	public class TargetFolderIdType
	{
		public BaseFolderIdType Item;
	}

	public abstract class BaseFolderType
	{
		public int TotalCount;
		public bool TotalCountSpecified;
		public int ChildFolderCount;
		public bool ChildFolderCountSpecified;
		public FolderIdType FolderId;
		public string DisplayName;
		public string FolderClass;
	}

	public class FolderType : BaseFolderType
	{
	}

	public class CalendarFolderType : BaseFolderType
	{
	}

	public class ContactsFolderType : BaseFolderType
	{
	}

	public class TasksFolderType : BaseFolderType
	{
	}

	public class ResponseMessageType
	{
		public ResponseClassType ResponseClass;
		public ResponseCodeType ResponseCode;
		public bool ResponseCodeSpecified;
		public string MessageText;
	}

	public class FolderInfoResponseMessageType : ResponseMessageType
	{
		public BaseFolderType[] Folders;
	}

	public class ItemInfoResponseMessageType : ResponseMessageType
	{
		public ArrayOfRealItemsType Items;
	}

	public class FindFolderResponseMessageType : ResponseMessageType
	{
		public FindFolderParentType RootFolder;
	}

	public class FindItemResponseMessageType : ResponseMessageType
	{
		public FindItemParentType RootFolder;
	}

	public class AttachmentInfoResponseMessageType : ResponseMessageType
	{
		public AttachmentType[] Attachments;
	}

	public class ResolveNamesResponseMessageType : ResponseMessageType
	{
		public ArrayOfResolutionType ResolutionSet;
	}

	public class GetServerTimeZonesResponseMessageType : ResponseMessageType
	{
		public ArrayOfTimeZoneDefinitionType TimeZoneDefinitions;
	}

	public class ArrayOfResponseMessagesType
	{
		public ResponseMessageType[] Items;
	}

	public abstract class BaseResponseMessageType
	{
		public ArrayOfResponseMessagesType ResponseMessages;
	}

	public class CreateItemResponseType : BaseResponseMessageType
	{
	}

	public class UpdateFolderResponseType : BaseResponseMessageType
	{
	}

	public class ResolveNamesResponseType : BaseResponseMessageType
	{
	}

	public class GetServerTimeZonesResponseType : BaseResponseMessageType
	{
	}

	public class GetAttachmentResponseType : BaseResponseMessageType
	{
	}

	public class DeleteItemResponseType : BaseResponseMessageType
	{
	}

	public class DeleteFolderResponseType : BaseResponseMessageType
	{
	}

	public class CreateFolderResponseType : BaseResponseMessageType
	{
	}

	public class CreateAttachmentResponseType : BaseResponseMessageType
	{
	}

	public class CopyItemResponseType : BaseResponseMessageType
	{
	}

	public class CopyFolderResponseType : BaseResponseMessageType
	{
	}

	public class FindFolderResponseType : BaseResponseMessageType
	{
	}

	public class FindItemResponseType : BaseResponseMessageType
	{
	}

	public class GetItemResponseType : BaseResponseMessageType
	{
	}

	public class GetFolderResponseType : BaseResponseMessageType
	{
	}

	public class MoveItemResponseType : BaseResponseMessageType
	{
	}

	public class FolderResponseShapeType
	{
		public DefaultShapeNamesType BaseShape;
	}

	public class ItemResponseShapeType
	{
		public DefaultShapeNamesType BaseShape;
		public BasePathToElementType[] AdditionalProperties;
	}

	public class AttachmentResponseShapeType
	{
		public BasePathToElementType[] AdditionalProperties;
	}

	public class IndexedPageViewType
	{
		public int MaxEntriesReturned;
		public bool MaxEntriesReturnedSpecified;
		public int Offset;
		public IndexBasePointType BasePoint;
	}

	public class RestrictionType
	{
		public object Item;
	}

	public class FindFolderType
	{
		public FolderResponseShapeType FolderShape;
		public RestrictionType Restriction;
		public BaseFolderIdType[] ParentFolderIds;
		public FolderQueryTraversalType Traversal;
	}

	public class FindItemType
	{
		public object Item;
		public ItemResponseShapeType ItemShape;
		public RestrictionType Restriction;
		public BaseFolderIdType[] ParentFolderIds;
		public ItemQueryTraversalType Traversal;
	}

	public class GetItemType
	{
		public ItemResponseShapeType ItemShape;
		public BaseItemIdType[] ItemIds;
	}

	public class GetFolderType
	{
		public FolderResponseShapeType FolderShape;
		public BaseFolderIdType[] FolderIds;
	}

	public class CreateItemType
	{
		public TargetFolderIdType SavedItemFolderId;
		public NonEmptyArrayOfAllItemsType Items;
		public MessageDispositionType MessageDisposition;
		public bool MessageDispositionSpecified;
		public CalendarItemCreateOrDeleteOperationType SendMeetingInvitations;
		public bool SendMeetingInvitationsSpecified;
	}

	public class UpdateFolderType
	{
		public FolderChangeType[] FolderChanges;
	}

	public class ResolveNamesType
	{
		public string UnresolvedEntry;
		public bool ReturnFullContactData;
	}

	public class MoveItemType
	{
		public TargetFolderIdType ToFolderId;
		public BaseItemIdType[] ItemIds;
		public bool ReturnNewItemIds;
	}

	public class GetServerTimeZonesType
	{
		public string[] Ids;
		public bool ReturnFullTimeZoneData;
		public bool ReturnFullTimeZoneDataSpecified;
	}

	public class GetAttachmentType
	{
		public AttachmentResponseShapeType AttachmentShape;
		public RequestAttachmentIdType[] AttachmentIds;
	}

	public class DeleteItemType
	{
		public BaseItemIdType[] ItemIds;
		public DisposalType DeleteType;
		public AffectedTaskOccurrencesType AffectedTaskOccurrences;
		public bool AffectedTaskOccurrencesSpecified;
		public CalendarItemCreateOrDeleteOperationType SendMeetingCancellations;
		public bool SendMeetingCancellationsSpecified;
	}

	public class DeleteFolderType
	{
		public BaseFolderIdType[] FolderIds;
		public DisposalType DeleteType;
	}

	public class CreateFolderType
	{
		public TargetFolderIdType ParentFolderId;
		public BaseFolderType[] Folders;
	}

	public class CreateAttachmentType
	{
		public ItemIdType ParentItemId;
		public AttachmentType[] Attachments;
	}

	public class CopyItemType
	{
		public TargetFolderIdType ToFolderId;
		public BaseItemIdType[] ItemIds;
	}

	public class CopyFolderType
	{
		public TargetFolderIdType ToFolderId;
		public BaseFolderIdType[] FolderIds;
	}

	public class SetFolderFieldType : FolderChangeDescriptionType
	{
		public BasePathToElementType Item;
		public BaseFolderType Item1;
	}

	public class FolderChangeType
	{
		public object Item;
		public FolderChangeDescriptionType[] Updates;
	}

	public abstract class FolderChangeDescriptionType
	{
	}

	public class ContainsExpressionType
	{
		public BasePathToElementType Item;
		public ConstantValueType Constant;
		public ContainmentModeType ContainmentMode;
		public bool ContainmentModeSpecified;
		public ContainmentComparisonType ContainmentComparison;
		public bool ContainmentComparisonSpecified;
	}

	public class IsGreaterThanType
	{
		public BasePathToElementType Item;
		public FieldURIOrConstantType FieldURIOrConstant;
	}

	public class FieldURIOrConstantType
	{
		public object Item;
	}

	public class ConstantValueType
	{
		public string Value;
	}

	public class ArrayOfRealItemsType
	{
		public ItemType[] Items;
	}

	public class NonEmptyArrayOfAllItemsType
	{
		public ItemType[] Items;
	}

	public class TimeZoneDefinitionType
	{
		public string Id;
		public string Name;
	}

	public class ArrayOfResolutionType
	{
		public ResolutionType[] Resolution;
	}

	public class ArrayOfTimeZoneDefinitionType
	{
		public TimeZoneDefinitionType[] TimeZoneDefinition;
	}

	public class FindFolderParentType
	{
		public BaseFolderType[] Folders;
	}

	public class FindItemParentType
	{
		public object Item;
	}

	public class ResolutionType
	{
		public EmailAddressType Mailbox;
	}

	public class RecurrenceType
	{
		public RecurrencePatternBaseType Item;
		public RecurrenceRangeBaseType Item1;
	}

	public class TaskRecurrenceType
	{
		public RecurrencePatternBaseType Item;
		public RecurrenceRangeBaseType Item1;
	}

	public abstract class RecurrencePatternBaseType
	{
	}

	public abstract class IntervalRecurrencePatternBaseType : RecurrencePatternBaseType
	{
		public int Interval;
	}

	public abstract class RegeneratingPatternBaseType : IntervalRecurrencePatternBaseType
	{
	}

	public class DailyRegeneratingPatternType : RegeneratingPatternBaseType
	{
	}

	public class WeeklyRegeneratingPatternType : RegeneratingPatternBaseType
	{
	}

	public class MonthlyRegeneratingPatternType : RegeneratingPatternBaseType
	{
	}

	public class YearlyRegeneratingPatternType : RegeneratingPatternBaseType
	{
	}

	public class DailyRecurrencePatternType : IntervalRecurrencePatternBaseType
	{
	}

	public class WeeklyRecurrencePatternType : IntervalRecurrencePatternBaseType
	{
		public string DaysOfWeek;
	}

	public class AbsoluteMonthlyRecurrencePatternType : IntervalRecurrencePatternBaseType
	{
		public int DayOfMonth;
	}

	public class RelativeMonthlyRecurrencePatternType : IntervalRecurrencePatternBaseType
	{
		public DayOfWeekType DaysOfWeek;
		public DayOfWeekIndexType DayOfWeekIndex;
	}

	public class AbsoluteYearlyRecurrencePatternType : RecurrencePatternBaseType
	{
		public int DayOfMonth;
		public MonthNamesType Month;
	}

	public class RelativeYearlyRecurrencePatternType : RecurrencePatternBaseType
	{
		public string DaysOfWeek;
		public DayOfWeekIndexType DayOfWeekIndex;
		public MonthNamesType Month;
	}

	public abstract class RecurrenceRangeBaseType
	{
		public DateTime StartDate;
	}

	public class NoEndRecurrenceRangeType : RecurrenceRangeBaseType
	{
	}

	public class EndDateRecurrenceRangeType : RecurrenceRangeBaseType
	{
		public DateTime EndDate;
	}

	public class NumberedRecurrenceRangeType : RecurrenceRangeBaseType
	{
		public int NumberOfOccurrences;
	}

	public enum LegacyFreeBusyType
	{
		Free,
		Tentative,
		Busy,
		OOF,
		NoData
	}

	public enum TaskStatusType
	{
		NotStarted,
		InProgress,
		Completed,
		WaitingOnOthers,
		Deferred
	}

	public enum MapiPropertyTypeType
	{
		ApplicationTime,
		ApplicationTimeArray,
		Binary,
		BinaryArray,
		Boolean,
		CLSID,
		CLSIDArray,
		Currency,
		CurrencyArray,
		Double,
		DoubleArray,
		Error,
		Float,
		FloatArray,
		Integer,
		IntegerArray,
		Long,
		LongArray,
		Null,
		Object,
		ObjectArray,
		Short,
		ShortArray,
		SystemTime,
		SystemTimeArray,
		String,
		StringArray
	}

	public enum ExchangeVersionType
	{
		Exchange2007,
		Exchange2007_SP1,
		Exchange2010,
		Exchange2010_SP1,
		Exchange2010_SP2,
		Exchange2013
	}

	public enum ResponseClassType
	{
		Success,
		Warning,
		Error
	}

	public enum ResponseCodeType
	{
		NoError,
		ErrorCannotCreateCalendarItemInNonCalendarFolder,
		ErrorCannotCreateContactInNonContactFolder,
		ErrorCannotCreatePostItemInNonMailFolder,
		ErrorCannotCreateTaskInNonTaskFolder,
		ErrorFolderExists,
		ErrorConnectionFailed
	}

	public enum MonthNamesType
	{
		January,
		February,
		March,
		April,
		May,
		June,
		July,
		August,
		September,
		October,
		November,
		December
	}

	public enum DayOfWeekType
	{
		Sunday,
		Monday,
		Tuesday,
		Wednesday,
		Thursday,
		Friday,
		Saturday,
		Day,
		Weekday,
		WeekendDay
	}

	public enum DefaultShapeNamesType
	{
		IdOnly,
		Default,
		AllProperties
	}

	public enum DistinguishedFolderIdNameType
	{
		calendar,
		contacts,
		drafts,
		msgfolderroot,
		publicfoldersroot,
		tasks
	}

	public enum BodyTypeType
	{
		HTML,
		Text
	}

	public enum FolderQueryTraversalType
	{
		Shallow,
		Deep,
		SoftDeleted
	}

	public enum ItemQueryTraversalType
	{
		Shallow,
		SoftDeleted,
		Associated
	}

	public enum DayOfWeekIndexType
	{
		First,
		Second,
		Third,
		Fourth,
		Last
	}

	public enum DisposalType
	{
		HardDelete,
		SoftDelete,
		MoveToDeletedItems
	}

	public enum CalendarItemCreateOrDeleteOperationType
	{
		SendToNone,
		SendOnlyToAll,
		SendToAllAndSaveCopy
	}

	public enum SensitivityChoicesType
	{
		Normal,
		Personal,
		Private,
		Confidential
	}

	public enum ImportanceChoicesType
	{
		Low,
		Normal,
		High
	}

	public enum MessageDispositionType
	{
		SaveOnly,
		SendOnly,
		SendAndSaveCopy
	}

	public enum ItemChoiceType
	{
		PrimarySmtpAddress,
		PrincipalName,
		SID,
		SmtpAddress
	}

	public enum ContainmentModeType
	{
		FullString,
		Prefixed,
		Substring,
		PrefixOnWords,
		ExactPhrase
	}

	public enum ContainmentComparisonType
	{
		Exact,
		IgnoreCase,
		IgnoreNonSpacingCharacters,
		Loose
	}

	public enum AffectedTaskOccurrencesType
	{
		AllOccurrences,
		SpecifiedOccurrenceOnly
	}

	public enum IndexBasePointType
	{
		Beginning,
		End
	}

	public enum UnindexedFieldURIType
	{
		folderDisplayName,
		itemDateTimeCreated
	}
}
