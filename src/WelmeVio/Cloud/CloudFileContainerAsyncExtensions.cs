using System.Threading;
using System.Threading.Tasks;

namespace WelmeVio.Cloud
{
	public static class CloudFileContainerAsyncExtensions
	{
		/// <summary>
		/// The plain existence check (not the strong one).
		/// </summary>
		public static Task<bool> ObjectExistsAsync(this ICloudFileContainerAsync container, CloudObjectName objectName, CancellationToken cancellationToken)
		{
			return container.ObjectExistsAsync(objectName, false, cancellationToken);
		}
	}
}
