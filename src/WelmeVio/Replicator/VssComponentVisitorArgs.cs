/*
 * Read-only event data pairing a VSS component's info with a success status and writer metadata;
 * only code in the same assembly can create it, since the constructor is internal.
 */
namespace WelmeVio.Replicator
{
    using WelmeVio.VSSInterop;
    using System;

    public class VssComponentVisitorArgs : EventArgs
	{
		private IComponentInfo componentInfo;
		private VssSuccessStatus status;
		private WriterMetadata writerMetadata;

		public IComponentInfo ComponentInfo => componentInfo;

		public VssSuccessStatus Status => status;

		public WriterMetadata WriterMetadata => writerMetadata;

		internal VssComponentVisitorArgs(IComponentInfo componentInfo, VssSuccessStatus status, WriterMetadata writerMetadata)
		{
			this.componentInfo = componentInfo;
			this.status = status;
			this.writerMetadata = writerMetadata;
		}
	}
}
