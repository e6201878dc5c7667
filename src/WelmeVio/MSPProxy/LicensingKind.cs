/*
 * Names the three licensing kinds that MSPInfoType switches its flags on.
 */
namespace WelmeVio.MSPProxy {
    public enum LicensingKind {
        Perpetual,
        MSP,
        MBC
    }
}
