/*
 * Outcomes of an authentication attempt in the Exchange picker.
 */
namespace WelmeVio.BA.IO.ExchangePicker.Helpers
{
    public enum AuthResult
    {
        Successful,
        AuthFailure,
        AuthPartial,
        Error,
        Unknown
    }
}
