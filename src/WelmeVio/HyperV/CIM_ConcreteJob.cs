/*
 * Wraps a WMI job object returned by asynchronous Hyper-V method calls, so callers can locate the
 * job, poll its state and collect its errors. FromInvocationResult builds the job from a call's
 * Job argument. Wait then polls IsJobComplete, which reads JobState, and every JobState read
 * refreshes the underlying management object first. If waiting ends in a state that is neither
 * complete nor Starting or Running, Wait throws using ErrorDescription and ErrorCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.WMI;
using System.Management;
using WelmeVio.IO;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace WelmeVio.HyperV
{
    public class CIM_ConcreteJob<T> : WMIHyperVAPIObject<T> where T : WMIDynamicObject<T>, new()
    {
        public CIM_ConcreteJob() : base() { }
        public CIM_ConcreteJob(ManagementObject wmiObject) : base(wmiObject) { }

        /// <summary>
        /// Returns null when the invocation result is null or no non-blank Job path is found; the
        /// Job value is looked up in out arguments first, then in ref arguments.
        /// </summary>
        public static T FromInvocationResult(WMIDynamicInvocationResult invocationResult)
        {
            T ConcreteJob = null;
            if (invocationResult != null)
            {
                object jobPath = null;
                if (!invocationResult.OutArguments.TryGetValue("Job", out jobPath))
                {
                    invocationResult.RefArguments.TryGetValue("Job", out jobPath);
                }
                string jp = jobPath.As<string>();
                if (!jp.IsNullOrWhiteSpace())
                {
                    ConcreteJob = WMIDynamicObject<T>.FromWMIPath(jp);
                }
            }
            return ConcreteJob;
        }
        public WmiJobState JobState
        { 
            get
            {
                // Refreshes the management object so each read reports the job's current state,
                // which is what lets polling through IsJobComplete see progress.
                this.WMIObject.Get();
                WmiJobState State = WmiJobState.Unknown;
                // A missing or non-ushort value leaves the state as Unknown.
                ushort? result = this.Dynamic.WMI_JobState as ushort?;
                if (result.HasValue)
                    State = (WmiJobState)result.Value;
                return State;
            }
        }

        public ushort? ErrorCode
        {
            get
            {
                // Not refreshed here; the value is whatever the last Get, such as a JobState read,
                // fetched.
                ushort? result = this.Dynamic.WMI_ErrorCode as ushort?;
                return result;
            }
        }

        public string ErrorDescription
        {
            get
            {
                string result = this.Dynamic.WMI_ErrorDescription as string;
                return result;
            }
        }

        /// <summary>
        /// Returns the method's result code, or 0 if the call produced no invocation result or
        /// threw; after an exception the error is logged and errors is set to null.
        /// </summary>
        public uint GetErrors(out IList<string> errors, bool getDescriptionsOnly = true)
        {
            uint resultCode = 0;
            object result = null;
            List<string> errorList = new List<string>();
            errors = errorList;
            string[] wmiErrors;
            try
            {

                var _this = (dynamic)this;
                // The v2 namespace uses GetErrorEx with an Errors array; other scopes use GetError
                // with one Error string, wrapped into a one-element array so both share the
                // handling below.
                if (this.WMIScope == @"root\virtualization\v2")
                {
                    result = _this.WMI_GetErrorEx(Errors: out wmiErrors);
                }
                else
                {
                    result = _this.WMI_GetError(Error: out wmiErrors);
                }
                var invocationResult = result as WMIDynamicInvocationResult;
                if (invocationResult != null)
                {
                    if (this.WMIScope == @"root\virtualization\v2")
                    {
                        wmiErrors = invocationResult.OutArguments["Errors"].As<string[]>();
                    }
                    else
                    {
                        wmiErrors = new string[] { invocationResult.OutArguments["Error"].As<string>() };
                    }
                    if (wmiErrors != null)
                    {
                        if (getDescriptionsOnly)
                        {
                            wmiErrors.ForAll(es => {
                                errorList.Add(this.ErrorXmlToDescription(es));
                            });
                        }
                        else
                        {
                            errorList.AddRange(wmiErrors);
                        }
                    }
                    resultCode = invocationResult.Result.As<uint>();
                }
            }
            catch (Exception e)
            {
                EventLog.AlternateLog("Msvm_ConcreteJob.GetErrors", e.ToString());
                errors = null;
            }
            return resultCode;
        }

        /// <summary>
        /// Waits for this job: with no timeout until it completes.
        /// </summary>
        public bool Wait(int millisecondsTimeout = -1)
        {
            return Wait(this, millisecondsTimeout);
        }

        /// <summary>
        /// Returns true for a null job or a completed one and false if time runs out while Starting
        /// or Running; any other unfinished state throws. A negative timeout waits without limit.
        /// </summary>
        public static bool Wait<J>(J job, int millisecondsTimeout)
            where J : CIM_ConcreteJob<T>
        {
            bool completed = false;
            int millisecondsInterval = 100;
            bool doTimeout = millisecondsTimeout > -1;
            if (job != null)
            {
                LoggingHelper.LogDebug(null, String.Format("Wait start: WMI job state is {0}", job.JobState), typeof(J).Name);
                while (!job.IsJobComplete())
                {
                    if (doTimeout)
                    {
                        // Shrinks the sleep to the time left, e.g. timeout 250 sleeps 100, 100,
                        // then 50, reaching 0 and breaking.
                        millisecondsInterval = Math.Min(millisecondsInterval, millisecondsTimeout);
                    }
                    Thread.Sleep(millisecondsInterval);
                    if (doTimeout)
                    {
                        millisecondsTimeout = Math.Max(0, millisecondsTimeout - millisecondsInterval);
                    }
                    // With no timeout the value stays negative, so only completion ends the loop.
                    if (millisecondsTimeout == 0)
                        break;
                }
                WMIHelper.LogManagementObjectProperties(job.WMIObject, job.GetType().Name);
                if (job.IsJobComplete())
                {
                    completed = true;
                }
                else if (job.JobState != WmiJobState.Starting && job.JobState != WmiJobState.Running)
                {
                    ExternalException last = new ExternalException(job.ErrorDescription, (int)job.ErrorCode);
                    LoggingHelper.LogError(last, String.Format("Wait completed. WMI job state is {0}", job.JobState), ErrorLevel.Error, typeof(J).Name);
                    throw last;
                }
            }
            else
            {
                completed = true;
            }
            return completed;
        }

        /// <summary>
        /// Terminated, Exception and Killed also count as complete, so completion does not imply
        /// success; IsSuccessful checks that.
        /// </summary>
        public bool IsJobComplete()
        {
            switch (this.JobState)
            {
                case WmiJobState.Completed:
                case WmiJobState.CompletedWithWarnings:
                case WmiJobState.Terminated:
                case WmiJobState.Exception:
                case WmiJobState.Killed:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsSuccessful()
        {
            switch (this.JobState)
            {
                case WmiJobState.Completed:
                case WmiJobState.CompletedWithWarnings:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses a different set from IsJobComplete: Service counts here, Terminated and Killed do
        /// not.
        /// </summary>
        public bool IsJobStateFinalised()
        {
            WmiJobState jobState = this.JobState;
            switch (jobState)
            {
                case WmiJobState.Completed:
                case WmiJobState.CompletedWithWarnings:
                case WmiJobState.Exception:
                case WmiJobState.Service:
                    return true;
                default:
                    return false;
            }
        }

    }


}
