/*
 * Exposes a web API that starts one background recovery build, reports whether it is running and
 * returns its latest progress. Build hands the request to StartBuild, which reuses a single shared
 * builder and creates fresh options for each run. The builder's event handlers write the static
 * progress snapshot and the running flag, and the status and progress endpoints read them. All
 * state is static, so every request sees the same build.
 */
using WelmeVio.BA.Licensing;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.RecoverAssist;
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web.Http;
using System.Web.Http.Description;


namespace WelmeVio.BA.WebAPI.Controllers
{
    public class RecoverAssistController : ApiController
    {
        /// <summary>
        /// Starts at zero with empty text, so the progress endpoint has something to return before
        /// any build has run.
        /// </summary>
        private static ProgressEventArgs currentProgressEventArgs = new ProgressEventArgs(0, 0, string.Empty, BuildTargetType.None, string.Empty);
        /// <summary>
        /// Created on the first build and reused afterwards, so its event handlers are attached
        /// only once. Cleanup drops it after a failed start, and the next build creates and wires a
        /// new one.
        /// </summary>
        private static RABuilder builder;
        private static RAOptions raOptions;
        private static RecoverAssistBuildOptions userOptions;


        [Route("api/v1/recoverassist/build")]
        [HttpPost()]
        [ResponseType(typeof(OperationResult))]
        public IHttpActionResult Build(RecoverAssistBuildOptions options)
        {
            // A missing body gets 403, the same code as a rejected start. Only unexpected
            // exceptions give 500.
            if (options == null) return Content(HttpStatusCode.Forbidden, OperationResult.Error(-1, "Missing parameters", ""));
            try
            {
                StartBuild(options);
            }
            catch (RaException ex)
            {
                return Content(HttpStatusCode.Forbidden, OperationResult.Error(-1, ex.Message, ""));
            }
            catch (Exception ex) 
            {
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(-1, ex.Message, ""));
            }
            return Ok(OperationResult.Success);
        }

        [Route("api/v1/recoverassist/status")]
        [ResponseType(typeof(RecoverAssistStatus))]
        public IHttpActionResult GetStatus()
        { 
            return Ok(new RecoverAssistStatus() { Running = Running });
        }

        [Route("api/v1/recoverassist/progress")]
        [ResponseType(typeof(RecoverAssistActivityDetails))]
        public IHttpActionResult GetProgress()
        {
            // Reads the latest snapshot written by the builder's handlers. StatusType is always
            // reported as Progress here, even after completion or an error.
            RecoverAssistActivityDetails details = new RecoverAssistActivityDetails()
            {
                 Progress = currentProgressEventArgs.Progress, Status = currentProgressEventArgs.Status, StatusType = StatusEventArgs.StatusKindType.Progress, Total = currentProgressEventArgs.Total,
                 Target = currentProgressEventArgs.Target, Path = currentProgressEventArgs.Path, UISelector = "RecoverAssistActivityDetails"            
            };
            return Ok(details);
        }

        /// <summary>
        /// Runs only when a start fails. It disposes both shared objects and nulls them, so the
        /// next build creates them again.
        /// </summary>
        private static void Cleanup()
        {
            builder?.Dispose();
            builder = null;

            raOptions?.Dispose();
            raOptions = null;

        }

        /// <summary>
        /// The highest progress accepted so far. StartBuild resets it to 0 before starting, so the
        /// new run's first reports get through.
        /// </summary>
        private static int OverallProgress {get; set;}

        private static void InitialiseBuilderAndOptions(RecoverAssistBuildOptions options)
        {
            if (builder == null)
            {
                builder = RecoverAssistHelper.GetRABuilder(MSPHelper.GetInfo());
                builder.OnProgressEvent += delegate (object sender, ProgressEventArgs args)
                {
                    // A report lower than one already seen is dropped, so the published progress
                    // never goes backwards. For example, after 40, a later 35 is ignored and 45 is
                    // accepted.
                    if (args.Progress >= OverallProgress)
                    {
                        OverallProgress = args.Progress;
                        // Overwrites the event's target and path with the caller's request, so
                        // clients see what they asked for.
                        args.Path = userOptions.TargetPath;
                        args.Target = userOptions.BuildTarget;
                        currentProgressEventArgs = args;
                        NotificationHandler.Instance.OnRecoverAssistProgress(StatusEventArgs.StatusKindType.Progress, args);
                    }
                };

                builder.OnCompleteEvent += delegate (object sender)
                {
                    ProgressEventArgs args = new ProgressEventArgs(100, 100, string.Empty, userOptions?.BuildTarget ?? BuildTargetType.None, userOptions?.TargetPath ?? string.Empty);
                    currentProgressEventArgs = args;
                    NotificationHandler.Instance.OnRecoverAssistProgress(StatusEventArgs.StatusKindType.Complete, args);
                    // Clearing the flag here is what allows the next build request to start.
                    Running = false;
                };

                builder.OnErrorEvent += delegate (object sender, int error, string message)
                {
                    // For errors, the Progress slot carries the error code and Total is fixed at
                    // 100.
                    ProgressEventArgs args = new ProgressEventArgs(error, 100, message, userOptions?.BuildTarget ?? BuildTargetType.None, userOptions?.TargetPath ?? string.Empty);
                    currentProgressEventArgs = args;
                    NotificationHandler.Instance.OnRecoverAssistProgress(StatusEventArgs.StatusKindType.Error, args);
                    Running = false;
                };

            }
            // The previous run's options are disposed before the new ones replace them.
            raOptions?.Dispose();
            raOptions = GetOptions(options);
            // Stored before the build starts, so the progress handler can read the target and
            // path.
            userOptions = options;
        }

        private static bool Running { get; set; }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void StartBuild(RecoverAssistBuildOptions options)
        {
            // Only one build may run at a time; a second request is rejected with 403. Requests
            // start one after another, so a second one sees the flag the first one set.
            if (Running) throw new RaException("Already running");

            try
            {
                InitialiseBuilderAndOptions(options);
                // The checks run after initialisation, so a rejected request still disposes the
                // builder and options through the catch below.
                if (raOptions == null || !raOptions.CheckOptions()) throw new RaException("Invalid options");
                if (options.BuildTarget == BuildTargetType.USB)
                {
                    if (!raOptions.CheckDrive()) throw new RaException($"Target '{options.TargetPath}' not suitable");
                }
                OverallProgress = 0;
                var result = (ExitCodes)builder?.StartHidden(raOptions);
                if (result == ExitCodes.EXIT_NO_ERROR)
                {
                    // Set only after the builder reports a successful start. Any other exit code
                    // is turned into an error.
                    Running = true;
                }
                else
                {
                    throw new RaException($"Failed to start builder - error: {result}");
                } 
                
            }
            catch (Exception)
            {
                Cleanup();
                throw;
            }
        }

        /// <summary>
        /// Builds from the installed system, with the Windows folder as the source. DoNotVerify
        /// returns that path without checking that it exists.
        /// </summary>
        private static RAOptions GetOptions(RecoverAssistBuildOptions options)
        {
            RAOptions raOptions = new RAOptions();
            raOptions.SetTargetPath(options.TargetPath);
            raOptions.SetSourceType(BuildSourceType.Installed);
            raOptions.SetSourcePath(Environment.GetFolderPath(Environment.SpecialFolder.Windows, Environment.SpecialFolderOption.DoNotVerify));
            raOptions.SetTargetType(options.BuildTarget);
            return raOptions;
        }
    }

    /// <summary>
    /// Marks expected failures such as a build already running, invalid options or an unsuitable
    /// drive, which Build reports as 403.
    /// </summary>
    class RaException : Exception
    {
        public RaException(string message) : base(message) { }
    }
}
