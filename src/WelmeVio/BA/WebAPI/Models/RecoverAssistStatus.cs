/*
 * Holds one flag telling whether the operation is running.
 */
namespace WelmeVio.BA.WebAPI.Models
{
	public class RecoverAssistStatus
	{
		public bool Running { get; set; }
	}
}
