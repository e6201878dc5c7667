/*
 * Contract for a named validator that turns a ValidationRequest into a ValidationResult.
 */
using WelmeVio.BA.WebAPI.Models;

namespace WelmeVio.BA.WebAPI.Validation
{
  public interface IModelValidator
  {
    string Name { get; }
    ValidationResult Validate(ValidationRequest validationRequest);
  }
}
