/*
 * Registration states; Unknown, being zero, is the default value.
 */
namespace WelmeVio.BA.WebServices.SSDP {

    public enum BAMMRegisrtationStatus
    {
	    Unknown,
	    Provisional,
	    Registered
    }
}
