/*
 * Pairs a changed activity with a flag marking whether it was added.
 */
using WelmeVio.BA.Core;

namespace WelmeVio.BA.WebAPI.Models
{
	public class ActivityTreeChangeInfo
	{
		public Activity Activity { get; set; }
		public bool ActivityAdded { get; set; }
	}
}
