/*
 * A void, parameterless delegate, so any no-argument action fits it.
 */
namespace WelmeVio.Activities
{
	public delegate void ActivityWorker();
}
