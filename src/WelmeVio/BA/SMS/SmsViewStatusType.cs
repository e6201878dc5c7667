/*
 * Internal SMS delivery status codes pinned from Invalid (0) to DeliveryFailed (6).
 */
namespace WelmeVio.BA.SMS {
	internal enum SmsViewStatusType {
		Invalid = 0,
		Scheduled = 1,
		Sent = 2,
		Buffered = 3,
		Delivered = 4,
		Expired = 5,
		DeliveryFailed = 6,
	}
}
