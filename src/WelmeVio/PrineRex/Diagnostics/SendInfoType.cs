/*
 * Kinds of information a user can send, where None means nothing is chosen.
 */
namespace WelmeVio.PrineRex.Diagnostics
{
	public enum SendInfoType
	{
		None,
		Error,
		Bug,
		Query,
		Feedback
	}
}
