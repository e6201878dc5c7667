/*
 * Units for counting progress: steps, percent, files or bytes, numbered 0 to 3.
 */
namespace WelmeVio.Activities
{
	public enum ProgressType
	{
		Steps,
		Percent,
		Files,
		Bytes
	}
}
