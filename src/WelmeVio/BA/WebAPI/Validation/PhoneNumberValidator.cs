/*
 * Checks that a request model deserializes to CryptoSafeGuardSettings and that its SMS number
 * passes the injected SmsNumberValidator. It returns the first error message on failure.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.CryptoSafeGuard;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Validation.Validators;

namespace WelmeVio.BA.WebAPI.Validation
{
    /// <summary>
    /// Needs an injected SmsNumberValidator, so the factory resolves this type through Ninject.
    /// </summary>
    public class PhoneNumberValidator : ModelValidator
    {
        private readonly SmsNumberValidator smsNumberValidator;
        [LocalizedSetting] private static string lsSmsNumber = "SMS Number";

        public PhoneNumberValidator(SmsNumberValidator smsNumberValidator)
        {
            this.smsNumberValidator = smsNumberValidator;
        }

        public override ValidationResult Validate(ValidationRequest validationRequest)
        {
            // A model that is not a JObject yields null here and fails with the schema message.
            CryptoSafeGuardSettings settings = (validationRequest.Model as JObject)?.ToObject<CryptoSafeGuardSettings>();
            if (settings == null)
            {
                return ValidationResult.Invalid($"Model must match '{nameof(CryptoSafeGuardSettings)}' schema");
            }

            List<string> errorMessages = new List<string>();

            // The validator adds its messages to errorMessages and uses lsSmsNumber as the field
            // label.
            if (!smsNumberValidator.Validate(settings.SmsNumber, lsSmsNumber, errorMessages))
            {
                // Only the first collected message is reported. "Unknown error" covers a failure
                // that added no message.
                return ValidationResult.Invalid(errorMessages.FirstOrDefault() ?? "Unknown error");
            }

            return ValidationResult.Valid();
        }
    }
}
