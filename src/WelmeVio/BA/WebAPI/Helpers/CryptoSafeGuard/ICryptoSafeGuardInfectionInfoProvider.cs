/*
 * Declares a contract for reading infection findings, either as an overall summary or as entries
 * for one directory, with a flag that turns whitelist filtering on or off. The enums mark an entry
 * as a file or a directory, and its path as local, network or guest.
 */
using WelmeVio.BA.WebAPI.Models.CryptoSafeGuard;

namespace WelmeVio.BA.WebAPI.Helpers.CryptoSafeGuard
{
  public enum CryptoSafeGuardInfectionEntryType
  {
    File,
    Directory
  }

  public enum CryptoSafeGuardInfectionEntryInfoPathType
  {
    Local,
    Network,
    Guest
  }

  public interface ICryptoSafeGuardInfectionInfoProvider
  {
    CryptoSafeGuardInfectionSummary GetInfectionSummary(bool applyWhitelist);

    CryptoSafeGuardInfectionEntryCollection GetInfectionInfo(string directory, bool applyWhitelist);
  }
}
