/*
 * Delegate for events that ask setup to run the migrator UI.
 */
namespace WelmeVio.PrineRex.Setup
{
	public delegate void RunMigratorUIEventHandler(object sender, RunMigratorUIEventArgs args);
}
