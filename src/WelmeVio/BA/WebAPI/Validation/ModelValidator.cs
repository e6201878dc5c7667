/*
 * Base for job validators: subclasses implement Validate, and Name reports the concrete class
 * name, e.g. "JobNameValidator".
 */
using WelmeVio.BA.WebAPI.Models;

namespace WelmeVio.BA.WebAPI.Validation
{
    public abstract class ModelValidator: IModelValidator
    {
        public abstract ValidationResult Validate(ValidationRequest request);

        public string Name
        {
            get
            {
                return
                    GetType().Name;
            }
        }
    }
}
