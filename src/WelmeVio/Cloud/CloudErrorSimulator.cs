using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using WelmeVio.Async;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.Config;
using WelmeVio.ErrorHandling;
using WelmeVio.Logging;

namespace WelmeVio.Cloud
{
    /// <summary>
    /// Utility class that allows to simulate some errors encountered during cloud operations.
    /// </summary>
    internal class CloudErrorSimulator
    {
        /// <summary>
        /// Each counter is shared by every call and counts requests only until the ignore threshold
        /// is passed.
        /// </summary>
        private Ref<long> _simulateRetriableExceptionRequestCounter = Ref<long>.From(0);
        private Ref<long> _simulateNonRetriableExceptionRequestCounter = Ref<long>.From(0);
        private Ref<long> _simulateDelayRequestCounter = Ref<long>.From(0);
        private Random _rng = new Random(Environment.TickCount);

        /// <summary>
        /// Causes a simulated error to populate if the specified configuration flags are enabled and the simulation conditions are satisfied.
        /// </summary>
        /// <param name="message">Message of the exception if an exception is forced and no inner exception is specified.</param>
        public async Task SimulateException(string message, ExceptionFilter exceptionFilter, CancellationToken cancellationToken, TimeSpan timeoutValue, bool ignoreNonRetriableException = false, bool ignoreRetriableException = false)
        {
            // The checks run in a fixed order: retriable failure, then non-retriable failure, then
            // delay. A thrown simulation skips the later ones.
            try
            {
                if (!ignoreRetriableException)
                {
                    await SimulateRetriableException(message);
                }
                if (!ignoreNonRetriableException)
                {
                    await SimulateNonRetriableException(message);
                }
                // A zero or negative timeout disables the delay simulation, since a delay derived
                // from it would be meaningless.
                if (timeoutValue != default(TimeSpan) && timeoutValue.Ticks > 0)
                {
                    await SimulateDelay(message, timeoutValue);
                }
            }
            catch (Exception ex)
            {
                // Every simulated failure reaches the caller wrapped the same way as a real cloud
                // failure, tagged "[Simulated Error]".
                throw CloudException.WrapException(
                    ex,
                    null,
                    "[Simulated Error]",
                    exceptionFilter,
                    cancellationToken);
            }
        }

        /// <summary>
        /// Simulates a retriable exception.
        /// </summary>
        private Task SimulateRetriableException(string message)
        {
            return SimulateBehaviour(
                "Simulate retriable exception",
                "CCSimulateRetriableException",
                _simulateRetriableExceptionRequestCounter, 
                async () =>
                {
                    // Yielding first makes the exception come from the resumed task rather than
                    // from the synchronous part of the call.
                    await Task.Yield();
                    message = "[SIMULATED][RETRIEABLE] Simulated failure. " + message;
                    // HTTP status 500 is what marks this failure as the retriable kind.
                    throw new HttpException(500, message);
                });
        }

        /// <summary>
        /// Simulates a non-retriable exception.
        /// </summary>
        private Task SimulateNonRetriableException(string message)
        {
            return SimulateBehaviour(
                "Simulate non-retriable exception",
                "CCSimulateNonRetriableException",
                _simulateNonRetriableExceptionRequestCounter,
                async () =>
                {
                    await Task.Yield();
                    // A plain ApplicationException rather than an HTTP error, so it is treated as
                    // the non-retriable kind.
                    throw new ApplicationException("[SIMULATED][NON-RETRIEABLE] Simulated failure. " + message);
                });
        }

        /// <summary>
        /// Simulates a global delay.
        /// </summary>
        private Task SimulateDelay(string message, TimeSpan timeoutValue)
        {
            return SimulateBehaviour(
                "Delay in request processing",
                "CCSimulateDelay",
                _simulateDelayRequestCounter,
                () =>
                {
                    // The delay is 10 seconds longer than the caller's timeout, so the timeout
                    // always elapses first. For example, a 30 s timeout gives a 40 s delay.
                    var delay = timeoutValue + TimeSpan.FromSeconds(10);
                    EventLog.LogDebugVerbose("CloudFileContainerWithRetry", $"Simulating delay of {delay} for {message}");
                    return Task.Delay(delay);
                });
        }

        /// <summary>
        /// Simulates a particular behaviour setting.
        /// </summary>
        /// <param name="behaviourName">Name of the behaviour the simulation is for. Used for creating logging messages.</param>
        /// <param name="enablingConfigPropertyName">Name of the boolean config property that enables the simulation of this particular behaviour.</param>
        /// <param name="requestCounter">
        /// Counter of the requests for a specific simulation.
        /// Needs to be a Ref object because of its access and modification by several threads.
        /// </param>
        /// <param name="simulation">The actual behaviour that needs to be simulated.</param>
        private async Task SimulateBehaviour(string behaviourName, string enablingConfigPropertyName, Ref<long> requestCounter, Func<Task> simulation)
        {
            // All three tuning values are read on each call, so config changes apply without
            // restarting.
            if (ConfigHelper.GetPropertyAsBool("", enablingConfigPropertyName, false))
            {
                var simulationBegin = ConfigHelper.GetPropertyAsInt("", enablingConfigPropertyName + "_NumberOfRequestsToIgnore", 0);
                // Once the counter has passed the threshold it is no longer incremented. Every
                // later request then takes this branch.
                if (Interlocked.Read(ref requestCounter.Value) > simulationBegin)
                {
                    int simulationChance = ConfigHelper.GetPropertyAsInt("", enablingConfigPropertyName + "_PercentageOfSimulationRequestsToGrant", 0);
                    // This gives a 0-999 draw against the percentage times 10. For example, 25
                    // grants val < 250, which is 25% of requests. A value of 0 never simulates and
                    // 100 or more always does.
                    int val = _rng.Next(1000);
                    if (val < simulationChance * 10)
                    {
                        await simulation();
                    }
                }
                else
                {
                    // Requests up to the threshold are counted and let through unsimulated. The
                    // log line is written once, when the count equals the threshold.
                    if (Interlocked.Increment(ref requestCounter.Value) == simulationBegin)
                    {
                        EventLog.LogDebug("CloudFileContainerWithRetry", $"The number of requests to simulate '{behaviourName}' has reached the threshold value {simulationBegin}.");
                    }
                }
            }
        }
    }
}
