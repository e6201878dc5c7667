/*
 * Rejects a recovery request whose model is not a JObject, or whose deserialized selections are
 * null or empty.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Globalization;


namespace WelmeVio.BA.WebAPI.Validation
{
    public class RecoverSelectionsValidator : ModelValidator
    {

        [LocalizedSetting] private static string lsSelectionsCannotBeEmpty = "Please select what you would like to recover.";

        /// <summary>
        /// Loads localized values for this type before first use, so lsSelectionsCannotBeEmpty can
        /// be replaced by a translated string.
        /// </summary>
        static RecoverSelectionsValidator()
        {
            LocalizedSettings.Load(typeof(RecoverSelectionsValidator));
        }

        public override ValidationResult Validate(ValidationRequest request)
        {
            RecoverySelections selections = null;

            if (request.Model is JObject jobject)
            {
                selections = jobject.ToObject<RecoverySelections>();
            }

            // A non-JObject model leaves selections null and falls into this check. Count()
            // enumerates the whole sequence to test for zero.
            if (selections?.Selections == null || selections.Selections.Count() == 0)
            {
                return ValidationResult.Invalid(lsSelectionsCannotBeEmpty);
            }

            return ValidationResult.Valid();
        }
    }
}
