/*
 * Contract for starting and stopping the CryptoSafeGuard shield with parameterless calls that
 * return nothing.
 */
namespace WelmeVio.BA.WebAPI.Helpers.CryptoSafeGuard
{
  public interface ICryptoSafeGuardShieldHelper
  {
    void StartCryptoSafeGuardShield();
    void StopCryptoSafeGuardShield();
  }
}
