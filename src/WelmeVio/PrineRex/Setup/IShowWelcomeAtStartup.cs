/*
 * Contract for turning on the welcome screen shown at startup.
 */
namespace WelmeVio.PrineRex.Setup
{
	public interface IShowWelcomeAtStartup
	{
		void SetShowWelcomeAtStartUp();
	}
}
