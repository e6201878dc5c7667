/*
 * Holds one licensing record as a serializable set of settable properties, which the IMSPInfo
 * interface exposes read-only. IsMBC and IsMSP are not stored but computed from LicensingKind, so
 * they follow it whenever it changes. Strings start empty rather than null, and dates start at
 * DateTime.MinValue.
 */
using System;

namespace WelmeVio.MSPProxy {
    [Serializable()]
    public class MSPInfoType : IMSPInfo {
        #region properties

        /// <summary>
        /// Static and writable, but read by the URL initializer only when an instance is created,
        /// so changing it affects only objects created afterwards.
        /// </summary>
        public static string MSPDefaultUrl = @"https://msp.vendor.example/activate";
        public LicensingKind LicensingKind { get; set; }
        public bool IsMBC {
            get {
                return LicensingKind == LicensingKind.MBC;
            }
        }
        /// <summary>
        /// True for both MSP and MBC, so IsMBC implies IsMSP; only Perpetual gives false.
        /// </summary>
        public bool IsMSP {
            get {
                return LicensingKind != LicensingKind.Perpetual;
            }
        }
        public bool LastCheckSuccessful { get; set; }
        public string MSPInstallID { get; set; } = string.Empty;
        /// <summary>
        /// DateTime.MinValue compares earlier than any other date, so any real date is later than
        /// this default.
        /// </summary>
        public DateTime NextCheckDate { get; set; } = DateTime.MinValue;
        public string URL { get; set; } = MSPDefaultUrl;
        public string Client { get; set; } = string.Empty;
        public string User { get; set; } = string.Empty;
        public DateTime LastCheckDate { get; set; } = DateTime.MinValue;
        public string VerifiedComputerName { get; set; } = string.Empty;
        public string Site { get; set; } = string.Empty;
        public string LicensingEditionName { get; set; } = string.Empty;
        public int LastCheckLicensingErrorNumber { get; set; }
        public string AccountName { get; set; } = string.Empty;
        public DateTime RegisteredOn { get; set; } = DateTime.MinValue;
        public DateTime AnniversaryDate { get; set; } = DateTime.MinValue;
        public string Status { get; set; } = string.Empty;
        #endregion
    }
}
