/*
 * Declares the license-key contract: checking key bytes, committing and checking activations,
 * mapping product strings to numeric codes and back, saving activation info, and reading the
 * activation time. Several methods return a KeyErrors or int result and also report failure text
 * through a ref string parameter. ProductSerialProcessing, CommitActivation and CheckKeyBytes take
 * the current time as an argument.
 */
using System;
using LordaRio.UI.Common;
namespace LordaRio.Protection {
    public interface IKey {
        int LicenseType {get;set;}
        bool SerialProcessingWas {get;set;}
        string[] ProductHandles {get;}
        int[] ProductDays {get;}
        KeyErrors ProductSerialProcessing(DateTime dt, ref string error, bool showNotify);
        void CheckProductExpire(string product, int[] allProducts, bool showMessageBox);
        int CommitActivation(string product, string key, bool bActivate, DateTime dt, ref byte[] srvResponse, ref string errorDesc);
        /// <summary>
        /// allProducts is passed by ref, so an implementation may replace the caller's array.
        /// </summary>
        KeyErrors CheckKeyBytes(string product, string key, DateTime dtNow, ref int[] allProducts, ref string errorDesc);
        string GenerateHID();
        int ProductStringToCode();
        int ProductStringToCode(string sCode);
        string ProductCodeToString(int nCode);
        int ProductStringToOrcmnCode(string sCode);
        int CheckActivation(string sKey, string sResponse);
        string GetLicenseString(LicenseVersion license);
        /// <summary>
        /// The two overloads differ only in naming products by an int array or by one product
        /// string.
        /// </summary>
        bool SaveActivationInfo(int[] allProducts, bool bErase, string key, string response, string user, string company);
        bool SaveActivationInfo(string product, bool bErase, string key, string response, string user, string company);
        DateTime GetActivationTime();
    }
}
