/*
 * Wraps a native media builder from ra.dll: the constructor creates the native object from the
 * license and version, keeps six callback delegates and a handle to itself alive, and registers
 * them so native code can report prepare, progress, completion, errors and wizard show or close.
 * Each static callback turns the sender pointer back into this builder and raises the matching
 * event when a handler is attached. Public methods forward to native calls, either on the created
 * instance (wizard, hidden run, cancel, wait) or as static entry points that use only the stored
 * license and version. Dispose deletes the native object before freeing the handles.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.RecoverAssist
{
    // Public interface to the RecoverAssist core DLL
    public class RABuilder : IDisposable
    {
        // Inner variables
        private IntPtr instance;
        /// <summary>
        /// One handle per callback delegate plus handleThis; all seven are allocated in the
        /// constructor and freed together in Dispose.
        /// </summary>
        private GCHandle handlePrepare;
        private GCHandle handleProgress;
        private GCHandle handleComplete;
        private GCHandle handleError;
        private GCHandle handleShow;
        private GCHandle handleClose;
        private GCHandle handleThis;
        /// <summary>
        /// Kept for the static RunApp calls, which take the license directly rather than the native
        /// instance.
        /// </summary>
        private String License;
        /// <summary>
        /// Set once Dispose has run, so a second call does nothing.
        /// </summary>
        private bool disposed;

        // External call definitions
        [DllImport("ra.dll", EntryPoint = "CMediaBuilder_Create")]
        private static extern IntPtr CMediaBuilder_Create([MarshalAs(UnmanagedType.LPWStr)]String license, ref int error,
            RAVersion raVersion);

        [DllImport("ra.dll")]
        private static extern void CMediaBuilder_Delete(IntPtr builder);

        /// <summary>
        /// mode is the integer chosen by StartWizard (0), StartWizardLocal (1) and StartWizardMedia
        /// (2).
        /// </summary>
        [DllImport("ra.dll")]
        private static extern int CMediaBuilder_RunUI(IntPtr builder, int mode);

        /// <summary>
        /// options is the raw pointer of an RAOptions object, taken from its Instance property.
        /// </summary>
        [DllImport("ra.dll")]
        private static extern int CMediaBuilder_Run(IntPtr builder, IntPtr options);

        [DllImport("ra.dll")]
        private static extern void CMediaBuilder_Cancel(IntPtr builder);

        [DllImport("ra.dll")]
        private static extern void CMediaBuilder_Wait(IntPtr builder);

        [DllImport("ra.dll")]
        private static extern int CMediaBuilder_GetVersionNumber();

        [DllImport("ra.dll")]
        private static extern int CMediaBuilder_GetBuildNumber();

        [DllImport("ra.dll")]
        private static extern int CanCreateFromLocal();

        [DllImport("ra.dll", EntryPoint = "CMediaBuilder_SetOnPrepare")]
        private static extern void SetPrepareCallback(IntPtr builder, PrepareCallback callback, IntPtr sender);

        [DllImport("ra.dll", EntryPoint = "CMediaBuilder_SetOnProgress")]
        private static extern void SetProgressCallback(IntPtr builder, ProgressCallback callback, IntPtr sender);

        [DllImport("ra.dll", EntryPoint = "CMediaBuilder_SetOnComplete")]
        private static extern void SetCompleteCallback(IntPtr builder, CompleteCallback callback, IntPtr sender);

        [DllImport("ra.dll", EntryPoint = "CMediaBuilder_SetOnError")]
        private static extern void SetErrorCallback(IntPtr builder, ErrorCallback callback, IntPtr sender);

        /// <summary>
        /// Show and close notifications reuse the CompleteCallback signature, which carries only
        /// the sender pointer.
        /// </summary>
        [DllImport("ra.dll", EntryPoint = "CMediaBuilder_SetOnShow")]
        private static extern void SetOnWizardShow(IntPtr builder, CompleteCallback callback, IntPtr sender);

        [DllImport("ra.dll", EntryPoint = "CMediaBuilder_SetOnClose")]
        private static extern void SetOnWizardClose(IntPtr builder, CompleteCallback callback, IntPtr sender);

        /// <summary>
        /// These three entry points take the license and version directly and need no builder
        /// instance.
        /// </summary>
        [DllImport("ra.dll", EntryPoint = "RunApp")]
        private static extern int RunApp([MarshalAs(UnmanagedType.LPWStr)]String licStr, RAVersion raVersion);

        [DllImport("ra.dll", EntryPoint = "RunAppLocal")]
        private static extern int RunAppLocal([MarshalAs(UnmanagedType.LPWStr)]String licStr, RAVersion raVersion);

        [DllImport("ra.dll", EntryPoint = "RunAppMedia")]
        private static extern int RunAppMedia([MarshalAs(UnmanagedType.LPWStr)]String licStr, RAVersion raVersion);
        /// <summary>
        /// Holds the code that CMediaBuilder_Create wrote through its ref parameter during
        /// construction, cast to ExitCodes.
        /// </summary>
        public ExitCodes RAErrorOnInit {get; private set;}
        /// <summary>
        /// Settable after construction; the RunApp methods read its current value, while the native
        /// instance was created with the value passed to the constructor.
        /// </summary>
        public RAVersion RAVersion {get; set;}
        
        // Callback definitions
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void PrepareCallback(IntPtr sender);
        /// <summary>
        /// Public handler types receive the builder itself as sender, not the raw pointer the
        /// native side passes.
        /// </summary>
        public delegate void PrepareHandler(Object sender);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void ProgressCallback(IntPtr sender, int progress, int total,
            [MarshalAs(UnmanagedType.BStr)]String message);
        /// <summary>
        /// Native progress arrives as progress, total and a BSTR message and is repackaged into
        /// ProgressEventArgs.
        /// </summary>
        public delegate void ProgressHandler(Object sender, ProgressEventArgs e);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void CompleteCallback(IntPtr sender);
        public delegate void CompleteHandler(Object sender);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void ErrorCallback(IntPtr sender, int error, [MarshalAs(UnmanagedType.BStr)]String message);
        public delegate void ErrorHandler(Object sender, int error, String message);

        // Delegates defined as fields so they aren't garbage collected
        private PrepareCallback callbackPrepare = new PrepareCallback(OnPrepare);
        private ProgressCallback callbackProgress = new ProgressCallback(OnProgress);
        private CompleteCallback callbackComplete = new CompleteCallback(OnComplete);
        private ErrorCallback callbackError = new ErrorCallback(OnError);
        private CompleteCallback callbackShow = new CompleteCallback(OnWizardShow);
        private CompleteCallback callbackClose = new CompleteCallback(OnWizardClose);

        // Events for handling callbacks
        public event PrepareHandler OnPrepareEvent;
        public event ProgressHandler OnProgressEvent;
        public event ErrorHandler OnErrorEvent;
        public event CompleteHandler OnCompleteEvent;
        public event CompleteHandler OnWizardShowEvent;
        public event CompleteHandler OnWizardCloseEvent;

        #region Public Methods
        /// <summary>
        /// All StartWizard variants return the native result unchanged; they differ only in the
        /// mode integer.
        /// </summary>
        public int StartWizard()
        {
            return CMediaBuilder_RunUI(instance, 0);
        }

        /// <summary>
        /// Uses the static native entry point, so it works from the stored License and current
        /// RAVersion without touching instance.
        /// </summary>
        public int RunApp()
        {
            return RunApp(License, RAVersion);
        }

        public int RunAppLocal()
        {
            return RunAppLocal(License, RAVersion);
        }

        public int RunAppMedia()
        {
            return RunAppMedia(License, RAVersion);
        }

        public int StartWizardLocal()
        {
            return CMediaBuilder_RunUI(instance, 1);
        }

        public int StartWizardMedia()
        {
            return CMediaBuilder_RunUI(instance, 2);
        }

        /// <summary>
        /// If options has been disposed, Instance is IntPtr.Zero and that zero pointer is what
        /// reaches the native call.
        /// </summary>
        public int StartHidden(RAOptions options)
        {
            return CMediaBuilder_Run(instance, options.Instance);
        }

        public bool CanCreateFromSystem()
        {
            // Native returns an int; any nonzero value maps to true.
            return CanCreateFromLocal() != 0;
        }

        public void Cancel()
        {
            CMediaBuilder_Cancel(instance);
        }

        public void Wait()
        {
            CMediaBuilder_Wait(instance);
        }

        public Version GetCurrentVersion()
        {
            // Both numbers pack two 16-bit parts per int and are unpacked by
            // RAOptions.MakeVersion.
            return RAOptions.MakeVersion(CMediaBuilder_GetVersionNumber(), CMediaBuilder_GetBuildNumber());
        }
        #endregion
        #region Private Methods

        // Constructor
        public RABuilder(String license, RAVersion raVersion)
        {
            // Field initializers have already created the six callback delegates before this body
            // runs, so the handles allocated next wrap non-null delegates.
            RAVersion = raVersion;

            // Must ensure delegates are not garbage collected
            handlePrepare = GCHandle.Alloc(callbackPrepare);
            handleProgress = GCHandle.Alloc(callbackProgress);
            handleComplete = GCHandle.Alloc(callbackComplete);
            handleError = GCHandle.Alloc(callbackError);
            handleShow = GCHandle.Alloc(callbackShow);
            handleClose = GCHandle.Alloc(callbackClose);

            // Used to refer to RABuilder instance within callbacks
            handleThis = GCHandle.Alloc(this);

            // Create core RecoverAssist object
            License = license;
            // error starts at 0 and receives whatever CMediaBuilder_Create writes through the ref
            // parameter.
            int error = 0;
            instance = CMediaBuilder_Create(License, ref error, RAVersion);
            RAErrorOnInit = (ExitCodes)error;

            // Set callbacks
            SetPrepareCallback(instance, callbackPrepare, GCHandle.ToIntPtr(handleThis));
            // Every registration passes the same handle token as sender; native code hands it back
            // as the first callback argument, which the static handlers convert into this object.
            // Registration runs regardless of the error value recorded above.
            SetProgressCallback(instance, callbackProgress, GCHandle.ToIntPtr(handleThis));
            SetCompleteCallback(instance, callbackComplete, GCHandle.ToIntPtr(handleThis));
            SetErrorCallback(instance, callbackError, GCHandle.ToIntPtr(handleThis));
            SetOnWizardShow(instance, callbackShow, GCHandle.ToIntPtr(handleThis));
            SetOnWizardClose(instance, callbackClose, GCHandle.ToIntPtr(handleThis));
        }

        // Static callback functions
        private static void OnPrepare(IntPtr sender)
        {
            // The explicit cast rebuilds the GCHandle from the token made by GCHandle.ToIntPtr in
            // the constructor; its Target is the builder kept reachable by handleThis.
            GCHandle h = (GCHandle)sender; // Get GCHandle
            RABuilder builder = h.Target as RABuilder; // Get instance of RecoverAssist -
                                                       // Target is a member in GCHandle
            if (builder.OnPrepareEvent != null)
            {
                // Handlers run on the thread from which the native code invoked the callback.
                builder.OnPrepareEvent(builder);
            }
        }

        private static void OnProgress(IntPtr sender, int progress, int total, String message)
        {
            GCHandle h = (GCHandle)sender;
            RABuilder builder = h.Target as RABuilder;
            if (builder.OnProgressEvent != null)
            {
                // The three-argument ProgressEventArgs constructor leaves Target as
                // BuildTargetType.None and Path as String.Empty.
                builder.OnProgressEvent(builder, new ProgressEventArgs(progress, total, message));
            }
        }

        private static void OnComplete(IntPtr sender)
        {
            GCHandle h = (GCHandle)sender;
            RABuilder builder = h.Target as RABuilder;
            if (builder.OnCompleteEvent != null)
            {
                builder.OnCompleteEvent(builder);
            }
        }

        private static void OnError(IntPtr sender, int error, String errMsg)
        {
            GCHandle h = (GCHandle)sender;
            RABuilder builder = h.Target as RABuilder;
            if (builder.OnErrorEvent != null)
            {
                // error is passed through as the raw native int, not cast to ExitCodes.
                builder.OnErrorEvent(builder, error, errMsg);
            }
        }
        /// <summary>
        /// Same token-to-builder lookup as OnPrepare, raising OnWizardShowEvent; OnWizardClose
        /// below does the same for OnWizardCloseEvent.
        /// </summary>
        private static void OnWizardShow(IntPtr sender)
        {
            GCHandle h = (GCHandle)sender;
            RABuilder builder = h.Target as RABuilder;
            if (builder.OnWizardShowEvent != null)
            {
                builder.OnWizardShowEvent(builder);
            }
        }
        private static void OnWizardClose(IntPtr sender)
        {
            GCHandle h = (GCHandle)sender;
            RABuilder builder = h.Target as RABuilder;
            if (builder.OnWizardCloseEvent != null)
            {
                builder.OnWizardCloseEvent(builder);
            }
        }
        #endregion
        #region IDisposable Interface
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization keeps the finalizer from repeating the cleanup after an
            // explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not read; the finalizer path and explicit calls run the same
        /// steps.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (instance != IntPtr.Zero)
                {
                    // The native builder is deleted before the handles are freed, so the delegates
                    // it was given stay reachable for as long as it exists.
                    CMediaBuilder_Delete(instance);
                    // Zeroing instance lets the IntPtr.Zero check skip the delete on any later
                    // path.
                    instance = IntPtr.Zero;
                }
                // Free callback handles
                handlePrepare.Free();
                handleProgress.Free();
                handleComplete.Free();
                handleError.Free();
                handleShow.Free();
                handleClose.Free();
                // Freeing handleThis drops the reference that kept this object reachable for
                // native callbacks.
                handleThis.Free();

                disposed = true;
            }
        }
        /// <summary>
        /// Finalizer path calls Dispose(false), which does the same native delete and handle frees.
        /// </summary>
        ~RABuilder()
        {
            Dispose(false);
        }
        #endregion
    }

}
