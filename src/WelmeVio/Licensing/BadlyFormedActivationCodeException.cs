/*
 * Exception that ConfigurationInfo throws when a configuration code has the wrong length or a
 * mismatched hash; its message comes from a localizable static string.
 */
using WelmeVio.Globalization;
using System;

namespace WelmeVio.Licensing
{
    [Serializable]
    public class BadlyFormedActivationCodeException : ApplicationException
    {
        [LocalizedSetting]
        private static string lsErrorBadlyFormedActivationCode;

        static BadlyFormedActivationCodeException()
        {
            lsErrorBadlyFormedActivationCode = "Badly formed Activation Code";
            // The English default is assigned first, and Load then runs against this type's
            // LocalizedSetting fields.
            LocalizedSettings.Load(typeof(BadlyFormedActivationCodeException));
        }

        public BadlyFormedActivationCodeException() : base(lsErrorBadlyFormedActivationCode)
        {
        }
    }
}
