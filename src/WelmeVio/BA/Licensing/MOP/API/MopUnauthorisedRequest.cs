/*
 * Three layered persistable request contracts: every request carries an install GUID, the
 * unauthorised form adds machine, computer name, build and machine-type details, and the
 * authorised form adds install and account tokens.
 */
namespace WelmeVio.BA.Licensing.MOP.API {
	public interface IMopRequest : WelmeVio.Threading.IPersistableItem {
		string InstallGuid { get; set; }
	}

	public interface IMopUnauthorisedRequest : IMopRequest, WelmeVio.Threading.IPersistableItem {
		string MachineInfo { get; set; }
		string ComputerName { get; set; }
		string Build { get; set; }
		bool IsVirtualMachine { get; set; }
		bool IsWorkstation { get; set; }
	}

	public interface IMopAuthorisedRequest : IMopUnauthorisedRequest, IMopRequest, WelmeVio.Threading.IPersistableItem{
		string InstallToken { get; set; }
		string AccountToken { get; set; }
	}
}
