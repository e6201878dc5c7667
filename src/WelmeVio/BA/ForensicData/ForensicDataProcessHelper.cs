/*
 * Runs an external tool through ExternalToolExecuteHelper, captures its output in a string and
 * maps the outcome to a ForensicDataCollectorResult. A nonzero exit code is logged, and the
 * captured text is still returned as a successful result unless collectOnFailure is false.
 * Cancellation is passed on to the caller. A TimeoutException gives null, or is rethrown when
 * throwOnTimeout is set, and any other exception gives the errored result.
 */
using WelmeVio.Logging;
using System;
using System.Text;
using System.Threading;

namespace WelmeVio.BA.ForensicData
{
    public static class ForensicDataProcessHelper
    {
        public static ForensicDataCollectorResult CollectFromProcess(
            string filePath, string arguments, int timeoutMs, CancellationToken cancellationToken,
            bool collectOnFailure = true, bool throwOnTimeout = false)
        {
            var processHelper = new ExternalToolExecuteHelper();

            try
            {
                StringBuilder sb = new StringBuilder();

                int exitCode = processHelper.ExecuteExternalToolWithTimeoutMS(filePath,
                    arguments, timeoutMs, true, ref sb, true, cancellationToken);

                // This check runs after the tool returns, so a cancellation made during the run
                // comes out as OperationCanceledException, which the first catch rethrows before
                // the general handler can log it.
                cancellationToken.ThrowIfCancellationRequested();

                if (exitCode != 0)
                {
                    EventLog.LogError(ErrorLevel.DebugVerbose, nameof(ForensicDataProcessHelper), string.Empty,
                        $"{filePath} {arguments} returned exit code {exitCode}");

                    if (!collectOnFailure)
                        return ForensicDataCollectorResult.ErroredResult;
                }

                return ForensicDataCollectorResult.CreateSuccessfulResult(sb.ToString());
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.DebugVerbose, nameof(ForensicDataProcessHelper), string.Empty,
                    $"Error when running {filePath} {arguments}", ex);

                if (ex is TimeoutException)
                {
                    if (throwOnTimeout)
                        throw;
                    return null;
                }

                return ForensicDataCollectorResult.ErroredResult;
            }
        }
    }
}
