/*
 * Contract for a service that exposes a single parameterless Stop method.
 */
namespace WelmeVio
{
	public interface IStoppableService
	{
		void Stop();
	}
}
