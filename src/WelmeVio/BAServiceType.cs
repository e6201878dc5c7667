/*
 * Gives each service kind a service name through its Description, such as wbengine for
 * WinImageEngine and VSS for VSS. Unlike the localized enums in this code it has no
 * LocalizedSetting attribute. None is 0 and carries no name, so it stands for no service.
 */
using WelmeVio.Globalization;

namespace WelmeVio {
	namespace BA {
		namespace ServiceProcess {
			public enum BAServiceType {
				None,
				[Description("zPrineRexService")]
				PrineRex,
				[Description("ntmssvc")]
				RSM,
				[Description("wPrineRex")]
				PrineRexV3Service,
				[Description("wBAMon")]
				PrineRexV3MonitorService,
				[Description("wbengine")]
				WinImageEngine,
				[Description("BAExchPlugIn")]
				BAExchPlugIn,
				[Description("MSiSCSI")]
				MicrosoftiSCSIInitiatorService,
				[Description("VSS")]
				VSS,
				[Description("zPrineRexMultisiteManagerService")]
				MultiSiteManager,
				[Description("zPrineRexERService")]
				PrineRexKamino,
				[Description("zPrineRexUpdateService")]
				PrineRexUpdateService,
				[Description("zPrineRexERUpdateService")]
				PrineRexUpdateServiceKamino
			}
		}
	}
}
