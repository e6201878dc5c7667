/*
 * One validation outcome: whether it passed, a message, whether the user may ignore it, and
 * optionally a replacement model with the name of the member that changed. Valid and Invalid build
 * the two cases. AbortValidation is left out of JSON.
 */
using Newtonsoft.Json;

namespace WelmeVio.BA.WebAPI.Models
{
    public class ValidationResult
    {
        public bool IsValid { get; set; }
        public string Message { get; set; }

        public string ChangedMember { get; set; }

        [JsonIgnore]
        public bool AbortValidation
        {
            get;
            set;
        }

        public bool CanIgnore { get; set; }

        public object Model { get; set; }

        public static ValidationResult Valid()
        {
            return new ValidationResult {IsValid = true};
        }

        public static ValidationResult Invalid(string message, bool canIgnore = false, object newModel = null,
            string changedMember = null)
        {
            // When no model is given, Model stays null, which leaves the original model unchanged.
            return new ValidationResult {IsValid = false, Message = message, CanIgnore = canIgnore, Model = newModel, ChangedMember = changedMember};
        }
    }
}
