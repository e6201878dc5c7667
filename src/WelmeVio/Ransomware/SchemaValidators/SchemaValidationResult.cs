/*
 * Holds the appended validation error text; a null or empty string means the document passed.
 */
namespace WelmeVio.Ransomware.SchemaValidators
{
    public class SchemaValidationResult
    {
        public SchemaValidationResult(string errors)
        {
            Errors = errors;
        }

        public string Errors { get; }
        public bool IsValid => string.IsNullOrEmpty(Errors);
    }
}
