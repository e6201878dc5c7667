using System;
using System.Threading;

using WelmeVio.Threading;
using WelmeVio.BA.WinImage;
using WelmeVio.BA.IO.RecoveryType;

namespace WelmeVio.BA.WinImage
{
    /// <summary>
    /// Parameters for retrieving required volumes
    /// </summary>
    public class GetRequiredVolumesRequest
    {
        public bool allCritical, systemState, useNewImpl, ignoreCheckServices;

        /// <summary>
        /// Create an empty request
        /// </summary>
        public GetRequiredVolumesRequest()
        {
        }

        /// <summary>
        /// Create a populated request
        /// </summary>
        public GetRequiredVolumesRequest(bool allCritical, bool systemState, bool useNewImpl, bool ignoreCheckServices)
        {
            this.allCritical = allCritical;
            this.systemState = systemState;
            this.useNewImpl = useNewImpl;
            this.ignoreCheckServices = ignoreCheckServices;
        }

        /// <summary>
        /// A request that asks for neither critical volumes nor system state has nothing to
        /// retrieve and is dropped.
        /// </summary>
        public bool IsEmpty()
        {
            return !this.allCritical && !this.systemState;
        }
    }

    /// <summary>
    /// Thread for retrieving the volumes required for a bare-metal backup
    /// </summary>
    public class GetRequiredVolumesThread : BaseWorkerThread
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name identifying the thread</param>
        public GetRequiredVolumesThread(string name)
            :base("Get Required Volumes Thread: " + name)
        {
        }

        /// <summary>
        /// Schedule a request to get the required volumes
        /// </summary>
        /// <param name="request">The parameters of the request</param>
        public void Request(GetRequiredVolumesRequest request)
        {
            this.ExceptionIfDisposed();
            if (request == null || request.IsEmpty())
            {
                return;
            }

            // Requests made after shutdown has begun are ignored.
            if (this.EndLoop)
            {
                return;
            }

            // Schedule the request
            base.Request(request);
        }

        /// <summary>
        /// Overridden to fire a completed event
        /// </summary>
        /// <param name="rqst">Operation being processed</param>
        protected override void ProcessRequest(object rqst)
        {
            this.ExceptionIfDisposed();
            GetRequiredVolumesRequest request = rqst as GetRequiredVolumesRequest;
            if (request == null)
            {
                return; 
            }
            string errorMessage;
            bool usedNewImpl = request.useNewImpl;
            // usedNewImpl is passed by ref because GetVolumes may switch implementation, and the
            // event reports the one actually used.
            BareMetalRequiredVolumes results = BareMetalGetVolumesUtils.GetVolumes(ref usedNewImpl, request.allCritical, request.systemState, request.ignoreCheckServices, out errorMessage);
            
            // Results finished after shutdown begins are discarded without raising the event.
            if (!this.EndLoop && this.OnRequestComplete != null)
            {
                this.OnRequestComplete(this, new GetRequiredVolumesCompleteEventArgs(request, results, usedNewImpl, errorMessage));
            }
        }

        /// <summary>
        /// Fired when a request has completed
        /// </summary>
        [field: NonSerialized]
        public event GetRequiredVolumesEventHandler OnRequestComplete;
    }

    /// <summary>
    /// Arguments relating to a completed GetRequiredVolumes request
    /// </summary>
    [Serializable]
    public class GetRequiredVolumesCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// The retrieved required volumes
        /// </summary>
        public readonly BareMetalRequiredVolumes requiredVolumes;

        /// <summary>
        /// request that results relate to
        /// </summary>
        public readonly GetRequiredVolumesRequest request;

        public readonly bool usedNewImpl;

        public readonly string errorMessage;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="request">The request that the results relate to</param>
        /// <param name="volumes">The retrieved required volumes</param>
        /// <param name="usedNewImpl">Whether the new implementation was used</param>
        /// <param name="errorMessage">Any error message produced</param>
        public GetRequiredVolumesCompleteEventArgs(GetRequiredVolumesRequest request, BareMetalRequiredVolumes volumes, bool usedNewImpl, string errorMessage)
        {
            this.requiredVolumes = volumes;
            this.request = request;
            this.usedNewImpl = usedNewImpl;
            this.errorMessage = errorMessage;
        }
    }
}
