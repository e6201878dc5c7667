using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Async;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.Config;
using Xunit;

namespace WelmeVio.Tests.Async
{
	/// <summary>
	/// The retrier the cloud provider and containers run each call through
	/// (CloudFileProviderWithRetry): a call failing with a retryable error is made again after a
	/// wait, an attempt that outlasts the timeout is given up and made again, and after the number
	/// of tries the retrier ends with MaximumRetriesException; the settings of the retrier's name
	/// override the tries and timeout the code passes.
	/// </summary>
	public class RetrierTests
	{
		[Fact]
		public async Task RetryableFailuresAreTriedAgainUntilOneSucceeds()
		{
			var retrier = new Retrier<RetryableCloudException>(3, TimeSpan.FromMilliseconds(1), 2, TimeSpan.Zero);
			var remaining = new List<int>();
			retrier.OnRetry += (sender, args) => remaining.Add(args.RetriesRemaining);
			int calls = 0;

			int result = await retrier.Retry(ct =>
			{
				if (++calls < 3)
					throw new RetryableCloudException("busy", null);
				return Task.FromResult(42);
			}, CancellationToken.None);

			Assert.Equal(42, result);
			Assert.Equal(new[] { 2, 1 }, remaining);
		}

		[Fact]
		public async Task AttemptsThatOutlastTheConfiguredTimeoutEndAfterTheConfiguredTries()
		{
			string name = "RetrierTest" + Guid.NewGuid().ToString("N");
			ConfigHelper.RegistryOnly.SetProperty("", name + "NumTries", 2);
			ConfigHelper.RegistryOnly.SetProperty("", name + "RetryTimeoutSeconds", 1);
			var retrier = Retrier<RetryableCloudException>.GetRetrier(name, 10, TimeSpan.FromMilliseconds(1), 1, TimeSpan.Zero);
			int calls = 0;

			var e = await Assert.ThrowsAsync<MaximumRetriesException>(() => retrier.Retry(async ct =>
			{
				calls++;
				await Task.Delay(Timeout.Infinite, ct);
			}, CancellationToken.None));

			Assert.Equal(2, calls);
			Assert.IsType<RetryTimeoutException>(e.InnerException);
		}
	}
}
