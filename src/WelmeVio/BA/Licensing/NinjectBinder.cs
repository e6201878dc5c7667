using WelmeVio.BA.Licensing.MOP;
using Ninject.Modules;

namespace WelmeVio.BA.Licensing
{
	/// <summary>
	/// The licensing managers the BA daemon and its proxies ask the shared kernel for: one MSP
	/// manager and one subscription manager a process.
	/// </summary>
	public class NinjectBinder : NinjectModule
	{
		public override void Load()
		{
			this.Kernel.Rebind<IMSPManagerApi>().ToMethod(context => MSPManager.GetInstance());
			this.Kernel.Rebind<IMSPManager>().ToMethod(context => MSPManager.GetInstance());
			this.Kernel.Rebind<IMopManagerApi>().ToMethod(context => MopManager.RemotableInstance);
			this.Kernel.Rebind<IMopManager>().ToMethod(context => MopManager.RemotableInstance);
		}
	}
}
