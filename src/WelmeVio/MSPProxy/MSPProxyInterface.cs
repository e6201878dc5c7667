/*
 * Declares the contracts around licensing state: IMBCProxy checks a user or a key, IMSPProxy reads
 * and writes licensing fields, and IMSPInfo gives a read-only view of a licensing record.
 * MSPInfoType implements IMSPInfo, and IMSPProxy can hand out a whole MSPInfoType through its
 * MSPInfo property, next to individual properties with matching names.
 */
using System;

namespace WelmeVio.MSPProxy {
    public interface IMBCProxy {
        bool Verify(string domainAndUser);
        bool EvaluateKey(string key);
    }

    public interface IMSPProxy {
        string URL {
            get;
            set;
        }
        /// <summary>
        /// Settable here, whereas MSPInfoType derives IsMSP from LicensingKind and has no setter
        /// for it.
        /// </summary>
        bool IsMSP {
            get;
            set;
        }
        DateTime LastCheckDate {
            get;
            set;
        }
        bool LastCheckSuccessful {
            get;
            set;
        }
        string MSPInstallID {
            get;
            set;
        }
        DateTime NextCheckDate {
            get;
            set;
        }
        string Client {
            get;
            set;
        }
        string VerifiedComputerName {
            get;
            set;
        }
        string Site {
            get;
            set;
        }
        int LastCheckLicensingErrorNumber {
            get;
            set;
        }
        /// <summary>
        /// Typed as the concrete MSPInfoType rather than IMSPInfo, so callers can set the record's
        /// properties through it.
        /// </summary>
        MSPInfoType MSPInfo {
            get;
            set;
        }
    }

    /// <summary>
    /// Read-only counterpart of the record; it adds IsMBC, User, LicensingEditionName, AccountName,
    /// RegisteredOn, AnniversaryDate and Status, which IMSPProxy does not declare.
    /// </summary>
    public interface IMSPInfo {
        bool IsMBC {
            get;
        }
        bool IsMSP {
            get;
        }
        string MSPInstallID {
            get;
        }
        string Client {
            get;
        }
        string User {
            get;
        }
        DateTime LastCheckDate {
            get;
        }
        bool LastCheckSuccessful {
            get;
        }
        DateTime NextCheckDate {
            get;
        }
        string URL {
            get;
        }
        string VerifiedComputerName {
            get;
        }
        string Site {
            get;
        }
        string LicensingEditionName {
            get;
        }
        int LastCheckLicensingErrorNumber {
            get;
        }
        string AccountName {
            get;
        }
        DateTime RegisteredOn {
            get;
        }
        DateTime AnniversaryDate {
            get;
        }
        string Status {
            get;
        }
    }
}
