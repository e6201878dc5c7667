/*
 * Validates one object of type T, returning a ValidationResult.
 */
using WelmeVio.BA.WebAPI.Models;

namespace WelmeVio.BA.Validation {
  public interface IDataValidator<T> {
    ValidationResult Validate(T obj);
  }
}
